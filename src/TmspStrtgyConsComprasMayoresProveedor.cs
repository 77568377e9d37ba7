/*
 * Fetches the top purchase breakdown for one supplier over a chosen period, together with the
 * period total. EjecutarConsulta clears the result tables, resolves the date range from the server
 * clock or the caller's dates, and writes it back into AConsulta. It maps purchase type and
 * breakdown to codes, then runs a totals query and a FIRST-limited breakdown query over
 * COMPRA_PROV_DESGL_2PER. The results are stored in AConsulta.TblTotales and
 * AConsulta.TblDesglose.
 */
namespace BradeMex
{
    using System;
    using System.Text;    
    using BrilalinComun;

    public class TmspStrtgyConsComprasMayoresProveedor: ImspStrtgyConsComprasMayores
    {

        #region "Implementación de miembros de la interface ImspStrtgyConsComprasMayores"
        
        /// <summary>
        /// Settings key shaped as
        /// \&lt;Sistema&gt;\&lt;Usuario.Nombre&gt;\Consultas\ComprasMayoresProveedor.
        /// </summary>
        public string LlaveRegistry
        {
            get
            {
                return @"\" + TmspStrgyVarGlobales.GetInstancia().Sistema + @"\" + 
                        TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + @"\Consultas\ComprasMayoresProveedor";
            }
        }

        public void EjecutarConsulta(TmspConsComprasMayores AConsulta, TmspSesionBD ASesionBD)
        {
            // Only supplier queries are accepted; others raise an ApplicationException.
            if (AConsulta.TipoConsulta != TmspTiposComunesCompras.TmspTipoConsultaCompras.tpcnsltProveedor)
            {
                throw new ApplicationException("El tipo de consulta no es el adecuado para" + 
                        "este persistor.");
            }

            // Inicializa los objetos que contendran el resultado obtenido del "AConsulta.TipoConsulta"
            AConsulta.TblDesglose = null;
            // Clearing both tables first means a failure in a later query leaves null rather than
            // earlier results.
            AConsulta.TblTotales = null;

            // Fecha actual del SERVER.
            DateTime lfechaserver = TmspInfoServerBd.GetFechaHoraServer();
            // The bounds start at the server time. Semana, Mes and Año replace them through ref
            // calls, and Otro uses the caller's FechaInicial and FechaFinal.
            DateTime lfechaini = lfechaserver;
            DateTime lfechafin = lfechaserver;

            switch (AConsulta.TipoFiltroPeriodo)
            {
                case TmspConsComprasMayores.TmspPeriodoConsulta.prdcnsltDia:
                    lfechaini = lfechaserver;
                    lfechafin = lfechaserver;
                    break;
                case TmspConsComprasMayores.TmspPeriodoConsulta.prdcnsltSemana:
                    TmspPeriodoDeFechas.GetFechasSemanaActual(ref lfechaini, ref lfechafin);
                    break;
                case TmspConsComprasMayores.TmspPeriodoConsulta.prdcnsltMes:
                    TmspPeriodoDeFechas.GetFechasMesActual(ref lfechaini, ref lfechafin);
                    break;
                case TmspConsComprasMayores.TmspPeriodoConsulta.prdcnsltAnio:
                    TmspPeriodoDeFechas.GetFechasAnioActual(ref lfechaini, ref lfechafin);
                    break;
                case TmspConsComprasMayores.TmspPeriodoConsulta.prdcnsltOtro:
                    lfechaini = AConsulta.FechaInicial;
                    lfechafin = AConsulta.FechaFinal;
                    break;
            }

            // The resolved range is written back so the caller knows which dates were queried.
            AConsulta.FechaInicial = lfechaini;
            AConsulta.FechaFinal = lfechafin;

            // Tipo de consulta (BRUTA, NETA)
            string lstrtipo = string.Empty;
            switch (AConsulta.TipoCompra)
            {
                case TmspConsComprasMayores.TmspTipoCompra.tpcmprNeta:
                    lstrtipo = "N";
                    break;
                case TmspConsComprasMayores.TmspTipoCompra.tpcmprBruta:
                    lstrtipo = "B";
                    break;
            }

            // Tipo de grupo para desglose (ALMACEN, PROVEEDOR, etc)
            string lstrtipodesglose = string.Empty;
            // Grupo de líneas gives "G", línea de artículos "L", almacén a lowercase "a" and
            // artículo an uppercase "A"; other breakdowns leave the code empty.
            switch (AConsulta.TipoDesglose)
            {
                case TmspConsComprasMayores.TmspDesgloseConsulta.dsglscnsltGrupoDeLineas:
                    lstrtipodesglose = "G";
                    break;
                case TmspConsComprasMayores.TmspDesgloseConsulta.dsglscnsltLineaDeArticulos:
                    lstrtipodesglose = "L";
                    break;
                case TmspConsComprasMayores.TmspDesgloseConsulta.dsglscnsltAlmacen:
                    lstrtipodesglose = "a";
                    break;
                case TmspConsComprasMayores.TmspDesgloseConsulta.dsglscnsltArticulo:
                    lstrtipodesglose = "A";
                    break;
            }

            StringBuilder lSqlQry = new StringBuilder();
            StringBuilder lSqlQryTotales = new StringBuilder();

            // The total always sums COMPRA_IMPORTE_PER1, with the fixed breakdown code 'P' and the
            // literals '01-01-1000' and NULL. CANTIDAD_N_ELEMENTOS and PERC come back as constant
            // 0.0.
            lSqlQryTotales.AppendLine("SELECT SUM(COMPRA_IMPORTE_PER1) AS CANTIDAD_TOTAL, ");
            lSqlQryTotales.AppendLine("0.0 AS CANTIDAD_N_ELEMENTOS, ");
            lSqlQryTotales.AppendLine("0.0 AS PERC ");
            lSqlQryTotales.AppendLine("FROM COMPRA_PROV_DESGL_2PER(@V_PROVEEDOR_ID, 0, ");
            lSqlQryTotales.AppendLine("@V_FECHA_INI,");
            lSqlQryTotales.AppendLine("@V_FECHA_FIN, '01-01-1000' , NULL, ");
            lSqlQryTotales.AppendLine("@V_TIPO_COMPRA, 'P')");

            ASesionBD.SetQuery(lSqlQryTotales.ToString());
            ASesionBD.SetQueryParam("V_PROVEEDOR_ID", AConsulta.ProveedorId);            
            ASesionBD.SetQueryParam("V_FECHA_INI", lfechaini);
            ASesionBD.SetQueryParam("V_FECHA_FIN", lfechafin);
            ASesionBD.SetQueryParam("V_TIPO_COMPRA", lstrtipo);

            AConsulta.TblTotales = ASesionBD.EjecutarQueryVista();

            

            // FIRST @MAXIMO caps the rows at NumMaximoElementos, taken in descending
            // COMPRA_IMPORTE_PER1 order.
            lSqlQry.AppendLine("SELECT FIRST @MAXIMO NOMBRE, COMPRA_IMPORTE_PER1 AS ");
            lSqlQry.AppendLine("COMPRA_CANTIDAD, 0.0 AS PERC");
            lSqlQry.AppendLine("FROM COMPRA_PROV_DESGL_2PER(@V_PROVEEDOR_ID, 0, ");
            lSqlQry.AppendLine("@V_FECHA_INI,");
            lSqlQry.AppendLine("@V_FECHA_FIN, '01-01-1000' , NULL,");
            lSqlQry.AppendLine("@V_TIPO_COMPRA, @V_TIPO_DESGLOSE) ");
            lSqlQry.AppendLine("ORDER BY COMPRA_IMPORTE_PER1 DESC ");            
            
            ASesionBD.SetQuery(lSqlQry.ToString());
            ASesionBD.SetQueryParam("MAXIMO", AConsulta.NumMaximoElementos);
            ASesionBD.SetQueryParam("V_PROVEEDOR_ID", AConsulta.ProveedorId);
            ASesionBD.SetQueryParam("V_FECHA_INI", lfechaini);
            ASesionBD.SetQueryParam("V_FECHA_FIN", lfechafin);
            ASesionBD.SetQueryParam("V_TIPO_COMPRA", lstrtipo);
            ASesionBD.SetQueryParam("V_TIPO_DESGLOSE", lstrtipodesglose);

            // The totals query has already run, so both tables are filled when this returns
            // normally.
            AConsulta.TblDesglose = ASesionBD.EjecutarQueryVista();                    
        }
        #endregion
    }
}
