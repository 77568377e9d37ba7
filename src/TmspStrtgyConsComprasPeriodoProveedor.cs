/*
 * Compares one supplier's purchase amounts in a current period with, optionally, the same period a
 * year earlier, using COMPRA_PROV_DESGL_2PER. It resolves the current range from the server date
 * or the caller's dates and derives the earlier range with GetFechaAnterior. It then maps the
 * purchase kind and the breakdown to codes. With DesglosarResultados set, it writes one row per
 * element into TblDetalles; otherwise it writes one total row into TblTotales. AConsulta's tables
 * are only set to null, so the results are read from this strategy's properties.
 */
using System;
using System.Data;
using System.Text;
using BrilalinComun;
using BrilalinInventarios;
using Microsoft.Win32;

namespace BradeMex
{
    public class TmspStrtgyConsComprasPeriodoProveedor : ImspStrtgyConsComprasPeriodo
    {
        #region Declaraciones

        /// <summary>
        /// Holds the single total row from the non-breakdown path; a breakdown run leaves it
        /// unchanged.
        /// </summary>
        public DataTable TblTotales
        {
            set;
            get;
        }

        /// <summary>
        /// Holds the per-element rows from the breakdown path; a totals run leaves it unchanged.
        /// </summary>
        public DataTable TblDetalles
        {
            set;
            get;
        }

        #endregion
        #region ImspStrtgyConsComprasPeriodo Members

        /// <summary>
        /// Builds the same system-and-user prefix as the other strategies, with its own
        /// ComprasPeriodoProveedor ending.
        /// </summary>
        public String LlaveRegistry
        {
            get 
            {
                return "\\" + TmspStrgyVarGlobales.GetInstancia().Sistema + @"\" + 
                       TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + @"\Consultas\ComprasPeriodoProveedor";
            }
        }

        public void EjecutarConsulta(
            TmspConsComprasPeriodo AConsulta,
            TmspSesionBD           ASesionBD)
        {                
            // Throws before any state changes when the query kind is not tpcnsltProveedor.
            if (AConsulta.TipoConsulta != TmspTiposComunesCompras.
                TmspTipoConsultaCompras.tpcnsltProveedor)
            {
                throw new System.ApplicationException(
                    "El tipo de consulta no es el adecuado paraeste persistor."
                );
            }
            
            // These tables are cleared but not refilled here; the results land on this object's
            // properties.
            AConsulta.TblDesglose = null;
            AConsulta.TblTotales  = null;
            
            DateTime FechaServer, FechaActualIni;
            DateTime FechaActualFin, FechaAnteriorIni, FechaAnteriorFin;

            FechaServer = TmspInfoServerBd.GetFechaHoraServer();

            FechaActualIni   = FechaServer;
            FechaActualFin   = FechaServer;
            
            // Dia uses the server timestamp, Semana, Mes and Anio are filled by ref, and Otro
            // keeps the caller's range; an unmatched value stays at the server time.
            switch(AConsulta.TipoFiltroPeriodo)
            {
                case TmspConsComprasPeriodo.TmspPeriodoReporte.prdrprtDia:
                    FechaActualIni = FechaServer;
                    FechaActualFin = FechaServer;
                    break;
                case TmspConsComprasPeriodo.TmspPeriodoReporte.prdrprtSemana:
                    TmspPeriodoDeFechas.GetFechasSemanaActual(ref FechaActualIni, ref FechaActualFin);
                    break;
                case TmspConsComprasPeriodo.TmspPeriodoReporte.prdrprtMes:
                    TmspPeriodoDeFechas.GetFechasMesActual(ref FechaActualIni, ref FechaActualFin);       
                    break;
                case TmspConsComprasPeriodo.TmspPeriodoReporte.prdrprtAnio:
                    TmspPeriodoDeFechas.GetFechasAnioActual(ref FechaActualIni, ref FechaActualFin);
                    break;
                case TmspConsComprasPeriodo.TmspPeriodoReporte.prdrprtOtro:
                    FechaActualIni = AConsulta.FechaInicial;
                    FechaActualFin = AConsulta.FechaFinal;
                    break;
            }

            AConsulta.FechaInicial = FechaActualIni;
            AConsulta.FechaFinal   = FechaActualFin;

            // Without a comparison, both previous bounds are 1000-01-01, a single-day second
            // period; with one, each current bound is mapped by GetFechaAnterior.
            if (!AConsulta.CompararAnioAnterior)
            {
                FechaAnteriorIni = new DateTime(1000,1,1);
                FechaAnteriorFin = new DateTime(1000,1,1);
            }
            else
            {
                FechaAnteriorIni = TmspPeriodoDeFechas.GetFechaAnterior(FechaActualIni);
                FechaAnteriorFin = TmspPeriodoDeFechas.GetFechaAnterior(FechaActualFin);
            }

            // Determina el tipo de compra.
            String TipoCompra = String.Empty;
            switch (AConsulta.TipoCompra)
            {
                case TmspConsComprasPeriodo.TmspTipoCompra.tpcmprNeta:
                    TipoCompra = "N";
                    break;
                case TmspConsComprasPeriodo.TmspTipoCompra.tpcmprBruta:
                    TipoCompra = "B";
                    break;
            }

            String TipoDesglose = String.Empty;
            
            // Group of lines ("G"), article line ("L") and warehouse ("a") are mapped. Any other
            // breakdown leaves the code empty, and no breakdown gives "P".
            if (AConsulta.DesglosarResultados)
            {
                switch (AConsulta.TipoDesglose)
                {
                    case TmspConsComprasPeriodo.TmspDesgloseReporte.dsglsrprtGrupoDeLineas:
                        TipoDesglose = "G";
                        break;
                    case TmspConsComprasPeriodo.TmspDesgloseReporte.dsglsrprtLineaDeArticulos:
                        TipoDesglose = "L";
                        break;
                    case TmspConsComprasPeriodo.TmspDesgloseReporte.dsglsrprtAlmacen:
                        TipoDesglose = "a";
                        break;
                }
            }
            else
            {
                TipoDesglose = "P";
            }


            StringBuilder SqlStr;

            SqlStr = new StringBuilder();

            if (AConsulta.DesglosarResultados)
            {
                // Sums the amount columns PER1 and PER2 only; this strategy never reads
                // TipoDatosConsulta.
                SqlStr.AppendLine("SELECT A.ELEM_ID, A.NOMBRE, ");
                SqlStr.AppendLine("SUM(A.COMPRA_IMPORTE_PER1) AS COMPRA_CANTIDAD_ACTUAL, ");
                SqlStr.AppendLine("SUM(A.COMPRA_IMPORTE_PER2) AS COMPRA_CANTIDAD_ANTERIOR, ");
                SqlStr.AppendLine("0.0 AS PERC ");
                SqlStr.AppendLine("FROM ");
                // The supplier id is bound as a parameter, and the second argument is fixed at 0.
                SqlStr.AppendLine("COMPRA_PROV_DESGL_2PER(@V_PROVEEDOR_ID,0,@V_FECHA_INI1,@V_FECHA_FIN1, ");
                SqlStr.AppendLine("@V_FECHA_INI2,@V_FECHA_FIN2, @V_TIPO_COMPRA, @V_TIPO_DESGLOSE) A ");
                SqlStr.AppendLine("GROUP BY A.ELEM_ID, A.NOMBRE ");
                SqlStr.AppendLine("ORDER BY A.NOMBRE ");

                ASesionBD.SetQuery(SqlStr.ToString());

                ASesionBD.SetQueryParam("V_PROVEEDOR_ID", AConsulta.ProveedorId);
                ASesionBD.SetQueryParam("V_FECHA_INI1"  , FechaActualIni);
                ASesionBD.SetQueryParam("V_FECHA_FIN1"  , FechaActualFin);
                ASesionBD.SetQueryParam("V_FECHA_INI2"  , FechaAnteriorIni);
                ASesionBD.SetQueryParam("V_FECHA_FIN2"  , FechaAnteriorFin);
                ASesionBD.SetQueryParam("V_TIPO_COMPRA" , TipoCompra);
                ASesionBD.SetQueryParam("V_TIPO_DESGLOSE", TipoDesglose);

                // Returns early, so the totals query below runs only when no breakdown is
                // requested.
                TblDetalles   = ASesionBD.EjecutarQueryVista();
                return;
            } 

            // Has no GROUP BY, so all rows from the function sum into one row, using breakdown
            // code 'P'.
            SqlStr.AppendLine("SELECT ");
            SqlStr.AppendLine("SUM(A.COMPRA_IMPORTE_PER1) AS COMPRA_CANTIDAD_ACTUAL, ");
            SqlStr.AppendLine("SUM(A.COMPRA_IMPORTE_PER2) AS COMPRA_CANTIDAD_ANTERIOR, ");
            SqlStr.AppendLine("0.0 AS PERC ");
            SqlStr.AppendLine("FROM ");
            SqlStr.AppendLine("COMPRA_PROV_DESGL_2PER(@V_PROVEEDOR_ID,0,@V_FECHA_INI1,@V_FECHA_FIN1, ");
            SqlStr.AppendLine("@V_FECHA_INI2,@V_FECHA_FIN2, @V_TIPO_COMPRA, 'P') A ");

            ASesionBD.SetQuery(SqlStr.ToString());

            ASesionBD.SetQueryParam("V_PROVEEDOR_ID", AConsulta.ProveedorId);
            ASesionBD.SetQueryParam("V_FECHA_INI1"  , FechaActualIni);
            ASesionBD.SetQueryParam("V_FECHA_FIN1"  , FechaActualFin);
            ASesionBD.SetQueryParam("V_FECHA_INI2"  , FechaAnteriorIni);
            ASesionBD.SetQueryParam("V_FECHA_FIN2"  , FechaAnteriorFin);
            ASesionBD.SetQueryParam("V_TIPO_COMPRA" , TipoCompra);

            // Only TblTotales is assigned on this path.
            TblTotales    = ASesionBD.EjecutarQueryVista();
        }

        #endregion
    }
}
