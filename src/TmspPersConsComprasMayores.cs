/*
 * Runs a purchases query through a pluggable strategy inside a transaction and, after commit,
 * turns the strategy's raw amounts into percentages of the overall total. Each breakdown row gets
 * its share of CANTIDAD_TOTAL, and the totals row gets the summed amount of the listed rows and
 * their combined share. The totals row is dropped when either figure is zero. The strategy also
 * supplies the registry key for saving and recovering queries.
 */
using System;
using System.Data;

using BrilalinComun;

namespace BradeMex
{
    public class TmspPersConsComprasMayores : TmspPersConsulta
    {
        private readonly ImspStrtgyConsComprasMayores FStrategyPersistor;

        public TmspPersConsComprasMayores()
        {
            FStrategyPersistor = new TmspStrtgyConsComprasMayoresTodas();
            FPersValorSerializado.LlaveRegistry = FStrategyPersistor.LlaveRegistry;
        }

        public TmspPersConsComprasMayores(ImspStrtgyConsComprasMayores AStrtgyConsComprasMayores)
        {
            FStrategyPersistor = AStrtgyConsComprasMayores;
            FPersValorSerializado.LlaveRegistry = FStrategyPersistor.LlaveRegistry;
        }

        protected override ImspConsulta Recuperar()
        {
            return FPersValorSerializado.Recuperar<TmspConsComprasMayores>();
        }

        protected override void GuardarSerializado(ImspConsulta AConsulta)
        {
            TmspConsComprasMayores lCons = AConsulta as TmspConsComprasMayores;

            FPersValorSerializado.Guardar<TmspConsComprasMayores>(lCons);
        }

        public override void ObtenerDatos(ImspConsulta AConsComprasMayores)
        {
            TmspConsComprasMayores lConsComprasMayores = AConsComprasMayores as
                TmspConsComprasMayores;

            try
            {
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.trsxOutOfForm, false);
                FSesionBD.StartTransaction(this);
                FStrategyPersistor.EjecutarConsulta(lConsComprasMayores, FSesionBD);
                FSesionBD.CommitTransaction(this);
            }
            catch (TmspException ex)
            {
                // On TmspException the rollback runs and the exception is rethrown, so no
                // percentages are computed.
                FSesionBD.RollbackTransaction(this);
                base.RedactarError(ex, "generar");
                throw;
            }
            ProcesarDataTables(lConsComprasMayores);
        }

        /// <summary>
        /// Percentages round both sides to whole numbers: a row amount of 250.4 against a total of
        /// 1000 gives 250 * 100 / 1000 = 25.
        /// </summary>
        private static void ProcesarDataTables(TmspConsComprasMayores AConsComprasMayores)
        {
            decimal lnSum = new decimal();
            decimal lnTotal = new decimal();
            if (AConsComprasMayores.TblTotales != null && AConsComprasMayores.TblTotales.Rows.Count > 0)
                lnTotal = TmspOpcion.OpcStrToDecimal(AConsComprasMayores.TblTotales.Rows[0]["CANTIDAD_TOTAL"].ToString());
            foreach (DataRow ldr in AConsComprasMayores.TblDesglose.Rows)
            {
                decimal lnPerc = TmspOpcion.OpcStrToDecimal(ldr["COMPRA_CANTIDAD"].ToString());
                // When the rounded total is zero, the share keeps its 0.0 placeholder.
                if (Math.Round(lnTotal, 0) != 0)
                    ldr["PERC"] = (Math.Round(lnPerc, 0) * 100) / Math.Round(lnTotal, 0);
                // The sum uses unrounded amounts, while the shares above use rounded ones.
                lnSum += lnPerc;

            }

            // A total that is nonzero but rounds to zero, such as 0.3, still stores the sum but
            // leaves PERC unchanged.
            if (lnSum != 0 && lnTotal != 0)
            {
                AConsComprasMayores.TblTotales.Rows[0]["CANTIDAD_N_ELEMENTOS"] = lnSum;
                if (Math.Round(lnTotal, 0) != 0)
                    AConsComprasMayores.TblTotales.Rows[0]["PERC"] = (Math.Round(lnSum, 0) * 100) / Math.Round(lnTotal, 0);
            }

            // When the listed rows sum to zero or the total is zero, the totals row is removed,
            // leaving TblTotales with no rows.
            if ((lnSum == 0 || lnTotal == 0) && AConsComprasMayores.TblTotales != null && AConsComprasMayores.TblTotales.Rows.Count > 0)
                AConsComprasMayores.TblTotales.Rows.RemoveAt(0);
        }

        public override string GetLlaveRegistry()
        {
            if (FStrategyPersistor != null)
                return FStrategyPersistor.LlaveRegistry;
            else
                return String.Empty;
        }

        protected override string GetNombreValorRegistry()
        {
            return "default";
        }
    }
}
