/*
 * Compares one article's purchases in a current period with, optionally, the same period a year
 * earlier, using COMPRA_ART_DESGL_2PER. It resolves the current range from the server date or the
 * caller's dates, derives the earlier range, and maps the options to codes. TipoDatosConsulta
 * chooses whether amounts or units are summed. With DesglosarResultados set, it writes one row per
 * breakdown element into TblDetalles; otherwise it writes a single total row into TblTotales.
 * AConsulta's own tables are set to null, so callers read the results from this strategy after
 * EjecutarConsulta returns.
 */
using System;
using System.Data;
using System.Text;
using BrilalinComun;
using BrilalinInventarios;
using Microsoft.Win32;

namespace BradeMex
{
    public class TmspStrtgyConsComprasPeriodoArticulo : ImspStrtgyConsComprasPeriodo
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
        /// Holds one row per ELEM_ID and NOMBRE from the breakdown path; a totals run leaves it
        /// unchanged.
        /// </summary>
        public DataTable TblDetalles
        {
            set;
            get;
        }

        #endregion
        #region ImspStrtgyConsComprasPeriodo Members

        /// <summary>
        /// Follows the other strategies' pattern but ends in ComprasPeriodoArticulo, so this
        /// strategy gets its own path for each system and user.
        /// </summary>
        public String LlaveRegistry
        {
            get 
            {
                return "\\" + TmspStrgyVarGlobales.GetInstancia().Sistema + @"\" + 
                       TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + @"\Consultas\ComprasPeriodoArticulo";
            }
        }

        public void EjecutarConsulta(
            TmspConsComprasPeriodo AConsulta,
            TmspSesionBD           ASesionBD)
        {                
            // Throws before any state changes when the query kind is not tpcnsltArticulo.
            if 
            (
                AConsulta.TipoConsulta != 
                TmspTiposComunesCompras.TmspTipoConsultaCompras.tpcnsltArticulo
            )
            {
                throw new System.ApplicationException(
                    "El tipo de consulta no es el adecuado paraeste persistor."
                );
            }
            
            // These two tables are cleared but not refilled by this method; the results go to
            // TblTotales and TblDetalles on this object.
            AConsulta.TblDesglose = null;
            AConsulta.TblTotales  = null;
            
            DateTime FechaServer, FechaActualIni;
            DateTime FechaActualFin, FechaAnteriorIni, FechaAnteriorFin;

            FechaServer = TmspInfoServerBd.GetFechaHoraServer();

            FechaActualIni   = FechaServer;
            FechaActualFin   = FechaServer;
            
            // Resolves the range the same way as the other period strategies: Dia keeps the server
            // timestamp, Semana, Mes and Anio are filled by ref, and Otro uses the caller's range.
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

            // Writes the resolved range back so the caller sees the dates that were queried.
            AConsulta.FechaInicial = FechaActualIni;
            AConsulta.FechaFinal   = FechaActualFin;

            // Without a year comparison, both previous-period bounds are the fixed date
            // 1000-01-01, so the second period is that single day. With a comparison,
            // GetFechaAnterior maps each bound separately.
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
            // With no default branch, a purchase kind other than Neta or Bruta sends an empty
            // string.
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

            // Only supplier type ("t") and warehouse ("a") are mapped. Any other breakdown leaves
            // TipoDesglose empty, and so does DesglosarResultados being false.
            if (AConsulta.DesglosarResultados)
            {
                switch (AConsulta.TipoDesglose)
                {
                    case TmspConsComprasPeriodo.TmspDesgloseReporte.dsglsrprtTipoDeProveedor:
                        TipoDesglose = "t";
                        break;
                    case TmspConsComprasPeriodo.TmspDesgloseReporte.dsglsrprtAlmacen:
                        TipoDesglose = "a";
                        break;
                }
            }

            // Base column name without a suffix; the SQL appends 1 or 2 for the current and
            // previous period. For example, units give COMPRA_UNID_PER1 and COMPRA_UNID_PER2.
            var CampoConsulta = "COMPRA_IMPORTE_PER";
            if (AConsulta.TipoDatosConsulta ==
                TmspTiposComunesCompras.TmspTipoDatosConsulta.tpdtscnsltUnidades)
                CampoConsulta = "COMPRA_UNID_PER";

            StringBuilder SqlStr;

            SqlStr = new StringBuilder();

            // Breakdown path: sums both periods per element, orders by name, and returns before
            // the totals query is built.
            if (AConsulta.DesglosarResultados)
            {
                SqlStr.AppendLine("SELECT A.ELEM_ID, A.NOMBRE, ");
                SqlStr.Append("SUM(A.");
                SqlStr.Append(CampoConsulta);
                SqlStr.AppendLine("1) AS COMPRA_CANTIDAD_ACTUAL, ");
                SqlStr.Append("SUM(A.");
                SqlStr.Append(CampoConsulta);
                SqlStr.AppendLine("2) AS COMPRA_CANTIDAD_ANTERIOR, ");
                SqlStr.AppendLine("0.0 AS PERC ");
                SqlStr.AppendLine("FROM ");
                // The function's second argument is fixed at 0 in both paths.
                SqlStr.AppendLine("COMPRA_ART_DESGL_2PER(@V_ARTICULO_ID, 0, @V_FECHA_INI1, @V_FECHA_FIN1, ");
                SqlStr.AppendLine("@V_FECHA_INI2, @V_FECHA_FIN2, @V_TIPO_COMPRA, @V_TIPO_DESGLOSE) A ");
                SqlStr.AppendLine("GROUP BY A.ELEM_ID, A.NOMBRE ");
                SqlStr.AppendLine("ORDER BY A.NOMBRE ");

                ASesionBD.SetQuery(SqlStr.ToString());

                ASesionBD.SetQueryParam("V_ARTICULO_ID" , AConsulta.ArticuloId);
                ASesionBD.SetQueryParam("V_FECHA_INI1"  , FechaActualIni);
                ASesionBD.SetQueryParam("V_FECHA_FIN1"  , FechaActualFin);
                ASesionBD.SetQueryParam("V_FECHA_INI2"  , FechaAnteriorIni);
                ASesionBD.SetQueryParam("V_FECHA_FIN2"  , FechaAnteriorFin);
                ASesionBD.SetQueryParam("V_TIPO_COMPRA" , TipoCompra);
                ASesionBD.SetQueryParam("V_TIPO_DESGLOSE", TipoDesglose);

                TblDetalles   = ASesionBD.EjecutarQueryVista();
                return;
            } 

            // Totals path: there is no GROUP BY, so the sums collapse into one row. The breakdown
            // code is the literal 'A' rather than a parameter.
            SqlStr.AppendLine("SELECT ");
            SqlStr.Append("SUM(A.");
            SqlStr.Append(CampoConsulta);
            SqlStr.AppendLine("1) AS COMPRA_CANTIDAD_ACTUAL, ");
            SqlStr.Append("SUM(A.");
            SqlStr.Append(CampoConsulta);
            SqlStr.Append("2) AS COMPRA_CANTIDAD_ANTERIOR, ");
            SqlStr.AppendLine("0.0 AS PERC ");
            SqlStr.AppendLine("FROM ");
            SqlStr.AppendLine("COMPRA_ART_DESGL_2PER(@V_ARTICULO_ID,0,@V_FECHA_INI1,@V_FECHA_FIN1, ");
            SqlStr.AppendLine("@V_FECHA_INI2,@V_FECHA_FIN2, @V_TIPO_COMPRA, 'A') A ");

            ASesionBD.SetQuery(SqlStr.ToString());

            ASesionBD.SetQueryParam("V_ARTICULO_ID" , AConsulta.ArticuloId);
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
