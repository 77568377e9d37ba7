/*
 * Fetches the top purchase breakdown for one article over a chosen period, together with the
 * period total. EjecutarConsulta clears the result tables, works out the date range from the
 * server clock or the caller's dates, and writes that range back into AConsulta. It turns purchase
 * type, breakdown and data type into codes and a column name. It then runs a totals query and a
 * FIRST-limited breakdown query over COMPRA_ART_DESGL_2PER, storing the results in
 * AConsulta.TblTotales and AConsulta.TblDesglose.
 */
namespace BradeMex
{
    using System;
    using System.Text;    
    using BrilalinComun;

    public class TmspStrtgyConsComprasMayoresArticulo: ImspStrtgyConsComprasMayores
    {
        #region "Implementación de miembros de la interface ImspStrtgyConsComprasMayores"
        
        /// <summary>
        /// Settings key shaped as
        /// \&lt;Sistema&gt;\&lt;Usuario.Nombre&gt;\Consultas\ComprasMayoresArticulo.
        /// </summary>
        public string LlaveRegistry
        {
            get
            {
                return @"\" + TmspStrgyVarGlobales.GetInstancia().Sistema + @"\" + 
                        TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + @"\Consultas\ComprasMayoresArticulo";
            }
        }

        public void EjecutarConsulta(TmspConsComprasMayores AConsulta, TmspSesionBD ASesionBD)
        {
            // Only article queries are accepted; others raise an ApplicationException.
            if (AConsulta.TipoConsulta != TmspTiposComunesCompras.TmspTipoConsultaCompras.tpcnsltArticulo)
            {
                throw new ApplicationException("El tipo de consulta no es el adecuado para" + 
                        "este persistor.");
            }

            // Inicializa los objetos que contendran el resltado obtenido del "AConsulta.TipoConsulta"
            AConsulta.TblDesglose = null;
            // Both tables are cleared first, so if a later step throws, the caller finds null
            // rather than results from an earlier run.
            AConsulta.TblTotales = null;

            // Fecha actual del SERVER.
            DateTime lfechaserver = TmspInfoServerBd.GetFechaHoraServer();
            // Both bounds start at the server time. Día keeps them, and Semana, Mes and Año let
            // TmspPeriodoDeFechas overwrite them through ref. Otro takes the caller's FechaInicial
            // and FechaFinal.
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

            // Writing the range back lets the caller show the dates the queries actually used.
            AConsulta.FechaInicial = lfechaini;
            AConsulta.FechaFinal = lfechafin;

            // Tipo de consulta (BRUTA, NETA)
            string lstrtipo = string.Empty;
            // Neta gives "N" and Bruta "B"; other values leave the code empty.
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
            // Almacén gives "a", tipo de proveedor "t" and proveedor "P"; other breakdowns leave
            // the code empty.
            switch (AConsulta.TipoDesglose)
            {
                case TmspConsComprasMayores.TmspDesgloseConsulta.dsglscnsltAlmacen:
                    lstrtipodesglose = "a";
                    break;
                case TmspConsComprasMayores.TmspDesgloseConsulta.dsglscnsltTipoDeProveedor:
                   lstrtipodesglose = "t";
                   break;
                case TmspConsComprasMayores.TmspDesgloseConsulta.dsglscnsltProveedor:
                   lstrtipodesglose = "P";
                   break;               
            }

            // Tipo de datos (DOLARES - UNIDADES)
            string lcampoConsulta = "COMPRA_IMPORTE_PER";
            // The query appends "1" to this base, so importe yields COMPRA_IMPORTE_PER1 and
            // unidades yields COMPRA_UNID_PER1.
            if (AConsulta.TipoDatosConsulta == TmspTiposComunesCompras.TmspTipoDatosConsulta.tpdtscnsltUnidades)
            {
                lcampoConsulta = "COMPRA_UNID_PER";
            }

            StringBuilder lSqlQry = new StringBuilder();
            StringBuilder lSqlQryTotales = new StringBuilder();
                        
            // Produces SUM(COMPRA_IMPORTE_PER1) AS CANTIDAD_TOTAL, or the units column, plus two
            // constant 0.0 columns. The fixed breakdown code 'A' and the literals '01-01-1000' and
            // NULL are passed unchanged.
            lSqlQryTotales.Append("SELECT SUM(");
            lSqlQryTotales.Append(lcampoConsulta);
            lSqlQryTotales.AppendLine("1) AS CANTIDAD_TOTAL, ");
            lSqlQryTotales.AppendLine("0.0 AS CANTIDAD_N_ELEMENTOS, ");
            lSqlQryTotales.AppendLine("0.0 AS PERC ");
            lSqlQryTotales.AppendLine("FROM COMPRA_ART_DESGL_2PER(@V_ARTICULO_ID, 0, ");                 
            lSqlQryTotales.AppendLine("@V_FECHA_INI,");
            lSqlQryTotales.AppendLine("@V_FECHA_FIN, '01-01-1000' , NULL, ");
            lSqlQryTotales.AppendLine("@V_TIPO_COMPRA, 'A')");

            ASesionBD.SetQuery(lSqlQryTotales.ToString());
            ASesionBD.SetQueryParam("V_ARTICULO_ID", AConsulta.ArticuloId);                        
            ASesionBD.SetQueryParam("V_FECHA_INI", lfechaini);
            ASesionBD.SetQueryParam("V_FECHA_FIN", lfechafin);
            ASesionBD.SetQueryParam("V_TIPO_COMPRA", lstrtipo);

            // The totals query runs before the breakdown, and each has its own SetQuery and
            // parameter set.
            AConsulta.TblTotales = ASesionBD.EjecutarQueryVista();
            
            // FIRST @MAXIMO keeps at most NumMaximoElementos rows. Rows are ordered by
            // COMPRA_IMPORTE_PER1 descending whichever data column is selected.
            lSqlQry.AppendLine("SELECT FIRST @MAXIMO NOMBRE, ");            
            lSqlQry.Append(lcampoConsulta);            
            lSqlQry.AppendLine("1 AS ");
            lSqlQry.AppendLine("COMPRA_CANTIDAD, 0.0 AS PERC");
            lSqlQry.AppendLine("FROM COMPRA_ART_DESGL_2PER(@V_ARTICULO_ID, 0, ");                 
            lSqlQry.AppendLine("@V_FECHA_INI,");
            lSqlQry.AppendLine("@V_FECHA_FIN, '01-01-1000' , NULL,");
            lSqlQry.AppendLine("@V_TIPO_COMPRA, @V_TIPO_DESGLOSE) ");
            lSqlQry.AppendLine("ORDER BY COMPRA_IMPORTE_PER1 DESC ");
                       
            ASesionBD.SetQuery(lSqlQry.ToString());
            ASesionBD.SetQueryParam("MAXIMO", AConsulta.NumMaximoElementos);
            ASesionBD.SetQueryParam("V_ARTICULO_ID", AConsulta.ArticuloId);      
            ASesionBD.SetQueryParam("V_FECHA_INI", lfechaini);
            ASesionBD.SetQueryParam("V_FECHA_FIN", lfechafin);
            ASesionBD.SetQueryParam("V_TIPO_COMPRA", lstrtipo);
            ASesionBD.SetQueryParam("V_TIPO_DESGLOSE", lstrtipodesglose);

            // This table holds the selected column renamed COMPRA_CANTIDAD and a constant PERC of
            // 0.0.
            AConsulta.TblDesglose = ASesionBD.EjecutarQueryVista();                    
        }
        #endregion
    }
}
