/*
 * Runs a purchases-by-year query through a pluggable strategy and reshapes its output into a
 * twelve-month table and a one-row totals table on the query object. ObtenerDatos clears the
 * query's tables, runs the strategy inside a transaction and, only after commit, calls
 * ProcesarDataTables. That step places the monthly values, then sums the totals, then computes
 * percentages, in that order, because the last step reads what the first two wrote. The strategy
 * supplies four tables, each with six monthly amounts in COMPRA_1 to COMPRA_6 on its first row for
 * one half of the current or previous year. It also supplies the registry key under which queries
 * are saved and recovered.
 */
using System;
using System.Data;
using System.Linq;

using BrilalinComun;

namespace BradeMex
{
    public class TmspPersConsComprasAnio : TmspPersConsulta
    {
        /// <summary>
        /// Executes the SQL and exposes the four half-year tables that are read afterwards; it is
        /// also the source of the registry key.
        /// </summary>
        private readonly ImspStrtgyConsComprasAnio FStrategyPersistor;

        public TmspPersConsComprasAnio()
        {
            // The parameterless constructor falls back to TmspStrtgyConsComprasAnioTodas.
            FStrategyPersistor = new TmspStrtgyConsComprasAnioTodas();
            // Copying the key here makes Recuperar and GuardarSerializado work under the
            // strategy's registry key.
            FPersValorSerializado.LlaveRegistry = FStrategyPersistor.LlaveRegistry;
        }

        public TmspPersConsComprasAnio(ImspStrtgyConsComprasAnio AStrtgyConsComprasAnio)
        {
            FStrategyPersistor = AStrtgyConsComprasAnio;
            FPersValorSerializado.LlaveRegistry = FStrategyPersistor.LlaveRegistry;
        }

        protected override ImspConsulta Recuperar()
        {
            return FPersValorSerializado.Recuperar<TmspConsComprasAnio>();
        }

        protected override void GuardarSerializado(ImspConsulta AConsulta)
        {
            // A query of any other type becomes null through the as cast and is passed to Guardar
            // that way.
            TmspConsComprasAnio lCons = AConsulta as TmspConsComprasAnio;

            FPersValorSerializado.Guardar<TmspConsComprasAnio>(lCons);
        }

        public override void ObtenerDatos(ImspConsulta AConsComprasAnio)
        {
            TmspConsComprasAnio lConsComprasAnio = AConsComprasAnio as
                TmspConsComprasAnio;
            // Clearing both tables first means a failed run leaves the query with no results
            // rather than those of an earlier run.
            lConsComprasAnio.TblDesglose = null;
            lConsComprasAnio.TblTotales = null;
            try
            {
                FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.trsxOutOfForm, false);
                FSesionBD.StartTransaction(this);
                FStrategyPersistor.EjecutarConsulta(lConsComprasAnio, FSesionBD);
                FSesionBD.CommitTransaction(this);
            }
            catch (TmspException ex)
            {
                FSesionBD.RollbackTransaction(this);
                base.RedactarError(ex, "generar");
                throw;
            }
            // Processing runs after commit and only reads the strategy's in-memory tables.
            ProcesarDataTables(lConsComprasAnio);
        }

        private void ProcesarDataTables(TmspConsComprasAnio AConsComprasAnio)
        {
            DataTable ldtTotales = GetDataTableTotales();
            DataTable ldtDetalles = GetDataTableDetalles();

            // Semester 1 fills rows 0 to 5 (January to June) and semester 2 fills rows 6 to 11.
            // Current-year amounts go to COMPRA_CANTIDAD_ACTUAL and previous-year amounts to
            // COMPRA_CANTIDAD_ANTERIOR.
            TransposeData(ldtDetalles, FStrategyPersistor.TblDetalleActualSemestre1, true, 1);
            TransposeData(ldtDetalles, FStrategyPersistor.TblDetalleActualSemestre2, true, 2);
            TransposeData(ldtDetalles, FStrategyPersistor.TblDetalleAnteriorSemestre1, false, 1);
            TransposeData(ldtDetalles, FStrategyPersistor.TblDetalleAnteriorSemestre2, false, 2);

            // Each call adds six months to the running sum in the single totals row, so after all
            // four calls it holds the full-year current and previous totals.
            CalcularTotales(ldtTotales, FStrategyPersistor.TblDetalleActualSemestre1, true);
            CalcularTotales(ldtTotales, FStrategyPersistor.TblDetalleActualSemestre2, true);
            CalcularTotales(ldtTotales, FStrategyPersistor.TblDetalleAnteriorSemestre1, false);
            CalcularTotales(ldtTotales, FStrategyPersistor.TblDetalleAnteriorSemestre2, false);

            // This must come last because it reads the month values and totals written above.
            CalcularPorcentajes(ldtDetalles, ldtTotales, AConsComprasAnio);
        }

        private void CalcularPorcentajes(DataTable ATablaDetalle, DataTable ATablaTotales,
            TmspConsComprasAnio AConsComprasAnio)
        {
            // The month of this date decides how many month rows survive the trim below.
            DateTime ldtFechaActual = AConsComprasAnio.FechaFinalPeriodoActual;
            Decimal ldCompraActual =
                TmspOpcion.OpcStrToDecimal(ATablaTotales.Rows[0]["COMPRA_CANTIDAD_ACTUAL"].ToString());
            Decimal ldCompraAnterior =
                TmspOpcion.OpcStrToDecimal(ATablaTotales.Rows[0]["COMPRA_CANTIDAD_ANTERIOR"].ToString());
            // There are three cases. If both totals are zero and no month has a purchase, the
            // totals become a table with no columns or rows. If both are zero but some month is
            // nonzero (for example +5 in March and -5 in April), PERC is 0. Otherwise PERC comes
            // from GetPorcentaje.
            if (ldCompraActual == 0 && ldCompraAnterior == 0 && !ExisteComprasAlgunMes(ATablaDetalle, AConsComprasAnio))
                ATablaTotales = new DataTable();
            else if (ldCompraActual == 0 && ldCompraAnterior == 0)
                ATablaTotales.Rows[0]["PERC"] = 0;
            else
                ATablaTotales.Rows[0]["PERC"] = TmspNumFuncs.GetPorcentaje(ldCompraActual, ldCompraAnterior);
            AConsComprasAnio.TblTotales = ATablaTotales;

            int lnMesActual = ldtFechaActual.Month;
            // Walks from December back to January. When the current month is May (5), indexes 11
            // down to 5 are removed, leaving January to May. Because the walk runs backwards, the
            // last row at each step is row i itself, and a past year (month 12) keeps all twelve
            // rows.
            for (Int32 i = 11; i >= 0; i--)
            {
                ldCompraActual = TmspOpcion.OpcStrToDecimal(ATablaDetalle.Rows[i]["COMPRA_CANTIDAD_ACTUAL"].ToString());
                ldCompraAnterior = TmspOpcion.OpcStrToDecimal(ATablaDetalle.Rows[i]["COMPRA_CANTIDAD_ANTERIOR"].ToString());
                ATablaDetalle.Rows[i]["PERC"] = TmspNumFuncs.GetPorcentaje(ldCompraActual, ldCompraAnterior);
                if (i >= lnMesActual)
                    ATablaDetalle.Rows.RemoveAt(ATablaDetalle.Rows.Count - 1);
            }
            AConsComprasAnio.TblDesglose = ATablaDetalle;
        }

        /// <summary>
        /// Returns true as soon as any month has a nonzero current-year amount, or a nonzero
        /// previous-year amount when CompararAnioAnterior is set; an empty table gives false.
        /// </summary>
        private Boolean ExisteComprasAlgunMes(DataTable ATablaDetalles, TmspConsComprasAnio AConsulta)
        {
            Decimal lnCantidad;
            
            for (int i = 0; i < ATablaDetalles.Rows.Count; i++)
            {
                // A failed parse leaves lnCantidad at zero, so an unparsable value counts as no
                // purchase.
                Decimal.TryParse(ATablaDetalles.Rows[i]["COMPRA_CANTIDAD_ACTUAL"].ToString(), out lnCantidad);
                if (lnCantidad != decimal.Zero)
                    return true;
                if (AConsulta.CompararAnioAnterior)
                {
                    Decimal.TryParse(ATablaDetalles.Rows[i]["COMPRA_CANTIDAD_ANTERIOR"].ToString(), out lnCantidad);
                    if (lnCantidad != decimal.Zero)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The row index equals the month number minus one, which TransposeData and
        /// CalcularPorcentajes rely on. Every amount starts at 0, so months without data show zero.
        /// </summary>
        private DataTable GetDataTableDetalles()
        {
            DataTable ldtNueva = new DataTable();
            
            DataColumn ldtCol = new DataColumn("NOMBRE", typeof(string));
            ldtNueva.Columns.Add(ldtCol);
            ldtCol = new DataColumn("COMPRA_CANTIDAD_ACTUAL", typeof(decimal));
            ldtNueva.Columns.Add(ldtCol);
            ldtCol = new DataColumn("COMPRA_CANTIDAD_ANTERIOR", typeof(decimal));
            ldtNueva.Columns.Add(ldtCol);
            ldtCol = new DataColumn("PERC", typeof(decimal));
            ldtNueva.Columns.Add(ldtCol);
            ldtCol = new DataColumn("NOMBRE_CORTO", typeof(string));
            ldtNueva.Columns.Add(ldtCol);

            ldtNueva.Rows.Add("Enero", 0, 0, 0, "Ene");
            ldtNueva.Rows.Add("Febrero", 0, 0, 0, "Feb");
            ldtNueva.Rows.Add("Marzo", 0, 0, 0, "Mar");
            ldtNueva.Rows.Add("Abril", 0, 0, 0, "Abr");
            ldtNueva.Rows.Add("Mayo", 0, 0, 0, "May");
            ldtNueva.Rows.Add("Junio", 0, 0, 0, "Jun");
            ldtNueva.Rows.Add("Julio", 0, 0, 0, "Jul");
            ldtNueva.Rows.Add("Agosto", 0, 0, 0, "Ago");
            ldtNueva.Rows.Add("Septiembre", 0, 0, 0, "Sep");
            ldtNueva.Rows.Add("Octubre", 0, 0, 0, "Oct");
            ldtNueva.Rows.Add("Noviembre", 0, 0, 0, "Nov");
            ldtNueva.Rows.Add("Diciembre", 0, 0, 0, "Dic");

            return ldtNueva;
        }

        /// <summary>
        /// Always returns exactly one row of zeros, so callers can index Rows[0] and add onto it.
        /// </summary>
        private DataTable GetDataTableTotales()
        {
            DataTable ldtNueva = new DataTable();

            DataColumn ldtCol = new DataColumn("COMPRA_CANTIDAD_ACTUAL", typeof(decimal));
            ldtNueva.Columns.Add(ldtCol);
            ldtCol = new DataColumn("COMPRA_CANTIDAD_ANTERIOR", typeof(decimal));
            ldtNueva.Columns.Add(ldtCol);
            ldtCol = new DataColumn("PERC", typeof(decimal));
            ldtNueva.Columns.Add(ldtCol);

            ldtNueva.Rows.Add(0, 0, 0);

            return ldtNueva;
        }

        /// <summary>
        /// Only the first source row is read, and an absent or empty source leaves the destination
        /// untouched. Any ASemestre other than 1 is treated as the second half; for example,
        /// semester 2 writes COMPRA_3 to row 8, September.
        /// </summary>
        private void TransposeData(DataTable ATablaDestino, DataTable ATablaOrigen, Boolean ADatosActuales,
            int ASemestre)
        {
            if (ATablaOrigen == null || ATablaOrigen.Rows.Count < 1)
                return;

            Int32 lnMesInicial;
            if (ASemestre == 1)
                lnMesInicial = 0;
            else
                lnMesInicial = 6;
            DataRow ldrOrigen = ATablaOrigen.Rows[0];
            if (ADatosActuales)
            {
                ATablaDestino.Rows[lnMesInicial + 0]["COMPRA_CANTIDAD_ACTUAL"] =
                                    TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_1"].ToString());
                ATablaDestino.Rows[lnMesInicial + 1]["COMPRA_CANTIDAD_ACTUAL"] =
                    TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_2"].ToString());
                ATablaDestino.Rows[lnMesInicial + 2]["COMPRA_CANTIDAD_ACTUAL"] =
                    TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_3"].ToString());
                ATablaDestino.Rows[lnMesInicial + 3]["COMPRA_CANTIDAD_ACTUAL"] =
                    TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_4"].ToString());
                ATablaDestino.Rows[lnMesInicial + 4]["COMPRA_CANTIDAD_ACTUAL"] =
                    TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_5"].ToString());
                ATablaDestino.Rows[lnMesInicial + 5]["COMPRA_CANTIDAD_ACTUAL"] =
                    TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_6"].ToString());
                return;
            }

            ATablaDestino.Rows[lnMesInicial + 0]["COMPRA_CANTIDAD_ANTERIOR"] =
                TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_1"].ToString());
            ATablaDestino.Rows[lnMesInicial + 1]["COMPRA_CANTIDAD_ANTERIOR"] =
                TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_2"].ToString());
            ATablaDestino.Rows[lnMesInicial + 2]["COMPRA_CANTIDAD_ANTERIOR"] =
                TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_3"].ToString());
            ATablaDestino.Rows[lnMesInicial + 3]["COMPRA_CANTIDAD_ANTERIOR"] =
                TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_4"].ToString());
            ATablaDestino.Rows[lnMesInicial + 4]["COMPRA_CANTIDAD_ANTERIOR"] =
                TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_5"].ToString());
            ATablaDestino.Rows[lnMesInicial + 5]["COMPRA_CANTIDAD_ANTERIOR"] =
                TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_6"].ToString());
        }


        /// <summary>
        /// Adds COMPRA_1 to COMPRA_6 from the first source row onto row 0 of the totals table; an
        /// absent or empty source adds nothing.
        /// </summary>
        private void CalcularTotales(DataTable ATablaDestino, DataTable ATablaOrigen, Boolean ADatosActuales)
        {
            if (ATablaOrigen == null || ATablaOrigen.Rows.Count < 1)
                return;

            DataRow ldrOrigen = ATablaOrigen.Rows[0];
            if (ADatosActuales)
            {
                ATablaDestino.Rows[0]["COMPRA_CANTIDAD_ACTUAL"] =
                    TmspOpcion.OpcStrToDecimal(ATablaDestino.Rows[0]["COMPRA_CANTIDAD_ACTUAL"].ToString()) +
                    TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_1"].ToString()) +
                    TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_2"].ToString()) +
                    TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_3"].ToString()) +
                    TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_4"].ToString()) +
                    TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_5"].ToString()) +
                    TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_6"].ToString());
            }
            else
            {
                ATablaDestino.Rows[0]["COMPRA_CANTIDAD_ANTERIOR"] =
                    TmspOpcion.OpcStrToDecimal(ATablaDestino.Rows[0]["COMPRA_CANTIDAD_ANTERIOR"].ToString()) +
                    TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_1"].ToString()) +
                    TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_2"].ToString()) +
                    TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_3"].ToString()) +
                    TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_4"].ToString()) +
                    TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_5"].ToString()) +
                    TmspOpcion.OpcStrToDecimal(ldrOrigen["COMPRA_6"].ToString());
            }
        }

        public override string GetLlaveRegistry()
        {
            if (FStrategyPersistor != null)
                return FStrategyPersistor.LlaveRegistry;
            else
                return String.Empty;
        }

        /// <summary>
        /// Returns one constant for every instance; only GetLlaveRegistry varies with the strategy.
        /// </summary>
        protected override string GetNombreValorRegistry()
        {
            return "default";
        }

    }
}
