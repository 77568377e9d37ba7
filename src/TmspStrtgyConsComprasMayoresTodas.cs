/*
 * Runs the all-suppliers largest-purchases query. It checks the query kind, resolves a date range
 * from the chosen period, and turns the purchase and breakdown options into one-letter codes. It
 * then runs two queries against COMPRA_DESGL_PER on the same database session. The first fills
 * AConsulta.TblTotales with the grand sum; the second fills AConsulta.TblDesglose with the top
 * rows ordered by amount. GetReporteId is called before each query, so each call to the function
 * gets its own id. Each query follows the same order: set it, bind its parameters, then execute
 * it.
 */
using System;
using System.Text;
using BrilalinComun;
using BrilalinInventarios;
using Microsoft.Win32;

namespace BradeMex
{
    public class TmspStrtgyConsComprasMayoresTodas : ImspStrtgyConsComprasMayores
    {
        #region ImspStrtgyConsComprasMayores Members

        /// <summary>
        /// Key path built on each read from the global system name and the current user's name. For
        /// example, system S and user U give \S\U\Consultas\ComprasMayores.
        /// </summary>
        public String LlaveRegistry
        {
            get 
            {
                return "\\" + TmspStrgyVarGlobales.GetInstancia().Sistema + @"\" + 
                       TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + @"\Consultas\ComprasMayores";
            }
        }

        public void EjecutarConsulta(
            TmspConsComprasMayores AConsulta,
            TmspSesionBD           ASesionBD)
        {                                   
            // The guard throws before anything is touched, so AConsulta's tables keep their
            // previous contents only when the query kind is wrong.
            if (AConsulta.TipoConsulta != TmspTiposComunesCompras.
                TmspTipoConsultaCompras.tpcnsltTodos)
            {
                throw new System.ApplicationException(
                    "El tipo de consulta no es el adecuado paraeste persistor."
                );
            }
            
            // Results are cleared up front, so if a later query throws the caller sees null tables
            // rather than results from an earlier run.
            AConsulta.TblDesglose = null;
            AConsulta.TblTotales  = null;
            
            // All relative periods are anchored on the database server's clock, not the client
            // machine's.
            DateTime FechaServer = TmspInfoServerBd.GetFechaHoraServer();

            DateTime FechaInicial = FechaServer;
            DateTime FechaFinal   = FechaServer;
            
            // Dia keeps both bounds at the server timestamp. Semana, Mes and Anio let
            // TmspPeriodoDeFechas overwrite both bounds by ref. Otro takes the caller's own range.
            // A value that matches no case leaves both bounds at the server time.
            switch(AConsulta.TipoFiltroPeriodo)
            {
                case TmspConsComprasMayores.TmspPeriodoConsulta.prdcnsltDia:
                    FechaInicial = FechaServer;
                    FechaFinal   = FechaServer;
                    break;
                case TmspConsComprasMayores.TmspPeriodoConsulta.prdcnsltSemana:
                    TmspPeriodoDeFechas.GetFechasSemanaActual(ref FechaInicial, ref FechaFinal);
                    break;
                case TmspConsComprasMayores.TmspPeriodoConsulta.prdcnsltMes:
                    TmspPeriodoDeFechas.GetFechasMesActual(ref FechaInicial, ref FechaFinal);
                    break;
                case TmspConsComprasMayores.TmspPeriodoConsulta.prdcnsltAnio:
                    TmspPeriodoDeFechas.GetFechasAnioActual(ref FechaInicial, ref FechaFinal);
                    break;
                case TmspConsComprasMayores.TmspPeriodoConsulta.prdcnsltOtro:
                    FechaInicial = AConsulta.FechaInicial;
                    FechaFinal   = AConsulta.FechaFinal;
                    break;
            }

            // The resolved range is written back, so the caller can read the dates that were
            // actually queried.
            AConsulta.FechaInicial = FechaInicial;
            AConsulta.FechaFinal   = FechaFinal;

            // Determina el tipo de compra.
            String TipoCompra = String.Empty;
            // There is no default branch, so a purchase kind other than Neta or Bruta sends an
            // empty string as V_TIPO_COMPRA.
            switch (AConsulta.TipoCompra)
            {
                case TmspConsComprasMayores.TmspTipoCompra.tpcmprNeta:
                    TipoCompra = "N";
                    break;
                case TmspConsComprasMayores.TmspTipoCompra.tpcmprBruta:
                    TipoCompra = "B";
                    break;
            }
            
            // Codes are case-sensitive: "a" is warehouse and "A" is article, "t" is supplier type
            // and "P" is supplier. An unmatched breakdown leaves the string empty.
            String TipoDesglose = String.Empty;
            switch (AConsulta.TipoDesglose)
            {
                case TmspConsComprasMayores.TmspDesgloseConsulta.dsglscnsltGrupoDeLineas:
                    TipoDesglose = "G";
                    break;
                case TmspConsComprasMayores.TmspDesgloseConsulta.dsglscnsltLineaDeArticulos:
                    TipoDesglose = "L";
                    break;
                case TmspConsComprasMayores.TmspDesgloseConsulta.dsglscnsltTipoDeProveedor:
                    TipoDesglose = "t";
                    break;
                case TmspConsComprasMayores.TmspDesgloseConsulta.dsglscnsltAlmacen:
                    TipoDesglose = "a";
                    break;
                case TmspConsComprasMayores.TmspDesgloseConsulta.dsglscnsltArticulo:
                    TipoDesglose = "A";
                    break;
                case TmspConsComprasMayores.TmspDesgloseConsulta.dsglscnsltProveedor:
                    TipoDesglose = "P";
                    break;
            }

            StringBuilder SqlStr;
            StringBuilder SqlTotales;

            Int32 ProcesoId;

            // Gets an id for the totals query; the detail query fetches a separate one further
            // down.
            ProcesoId = GetReporteId(ASesionBD);

            SqlTotales = new StringBuilder();

            // Sums COMPRA_IMPORTE over every row the function returns, and COALESCE turns an empty
            // result into 0.0. CANTIDAD_N_ELEMENTOS and PERC are constant 0.0 columns.
            SqlTotales.AppendLine("SELECT COALESCE(SUM(COMPRA_IMPORTE),0.0) ");
            SqlTotales.AppendLine("AS CANTIDAD_TOTAL, ");
            SqlTotales.AppendLine("0.0 AS CANTIDAD_N_ELEMENTOS, ");
            SqlTotales.AppendLine("0.0 AS PERC ");
            SqlTotales.AppendLine("FROM COMPRA_DESGL_PER(@V_FECHA_INI,@V_FECHA_FIN, ");
            SqlTotales.AppendLine("@V_ALMACEN_ID,@V_TIPO_COMPRA,@V_COMPRA_MIN, ");
            SqlTotales.AppendLine("@V_TIPO_DESGLOSE, @V_PROCESO_ID) A ");

            ASesionBD.SetQuery(SqlTotales.ToString());

            ASesionBD.SetQueryParam("V_FECHA_INI"   , FechaInicial);
            ASesionBD.SetQueryParam("V_FECHA_FIN"   , FechaFinal);
            // Both queries pass warehouse 0 and minimum purchase 0.
            ASesionBD.SetQueryParam("V_ALMACEN_ID"  , 0);
            ASesionBD.SetQueryParam("V_TIPO_COMPRA" , TipoCompra);
            ASesionBD.SetQueryParam("V_COMPRA_MIN"  , 0);
            // The totals query always uses breakdown code "P", whatever TipoDesglose holds.
            ASesionBD.SetQueryParam("V_TIPO_DESGLOSE", "P");
            ASesionBD.SetQueryParam("V_PROCESO_ID", ProcesoId);

            AConsulta.TblTotales  = ASesionBD.EjecutarQueryVista();

            // A second call, so the detail query runs with its own id rather than reusing the
            // totals one.
            ProcesoId = GetReporteId(ASesionBD);

            SqlStr = new StringBuilder();

            // FIRST @MAXIMO takes rows after ORDER BY COMPRA_IMPORTE DESC, so NumMaximoElementos =
            // 10 returns the ten largest amounts. COALESCE changes only the output column; sorting
            // uses the raw column.
            SqlStr.AppendLine("SELECT FIRST @MAXIMO NOMBRE, COALESCE(COMPRA_IMPORTE, 0.0) ");
            SqlStr.AppendLine("AS COMPRA_CANTIDAD,");
            SqlStr.AppendLine("0.0 AS PERC ");
            SqlStr.AppendLine("FROM ");
            SqlStr.AppendLine("COMPRA_DESGL_PER(@V_FECHA_INI,@V_FECHA_FIN,@V_ALMACEN_ID,");
            SqlStr.AppendLine("@V_TIPO_COMPRA,@V_COMPRA_MIN,");
            SqlStr.AppendLine("@V_TIPO_DESGLOSE, @V_PROCESO_ID) A");
            SqlStr.AppendLine("ORDER BY COMPRA_IMPORTE DESC ");

            ASesionBD.SetQuery(SqlStr.ToString());

            // MAXIMO is bound on the same session alongside the function parameters.
            ASesionBD.SetQueryParam("MAXIMO",       AConsulta.NumMaximoElementos);
            ASesionBD.SetQueryParam("V_FECHA_INI"   , FechaInicial);
            ASesionBD.SetQueryParam("V_FECHA_FIN"   , FechaFinal);
            ASesionBD.SetQueryParam("V_ALMACEN_ID"  , 0);
            ASesionBD.SetQueryParam("V_TIPO_COMPRA" , TipoCompra);
            ASesionBD.SetQueryParam("V_COMPRA_MIN"  , 0);
            ASesionBD.SetQueryParam("V_TIPO_DESGLOSE" , TipoDesglose);
            ASesionBD.SetQueryParam("V_PROCESO_ID", ProcesoId);

            // This is the only place TblDesglose is filled; TblTotales was set by the first query.
            AConsulta.TblDesglose = ASesionBD.EjecutarQueryVista();
        }

        /// <summary>
        /// Runs GET_REPORTE_ID on the given session and returns its REPORTE_ID output as an int. It
        /// replaces whatever query the session held, so callers must set their own query
        /// afterwards, as EjecutarConsulta does.
        /// </summary>
        private int GetReporteId(TmspSesionBD ASesionBD)
        {
            StringBuilder SqlStr;

            SqlStr = new StringBuilder();
            SqlStr.AppendLine("EXECUTE PROCEDURE GET_REPORTE_ID ");

            ASesionBD.SetQuery(SqlStr.ToString());

            // The output parameter is declared before execution so its value can be read back
            // afterwards.
            ASesionBD.SetQueryParamReturn("REPORTE_ID");
            
            ASesionBD.EjecutarQueryProcedure();

            // The output value is converted to text and then parsed to an int by
            // TmspOpcion.OpcStrToInt.
            return TmspOpcion.OpcStrToInt(ASesionBD.GetQueryParamReturn("REPORTE_ID").ToString());
        }

        #endregion
    }
}
