/*
 * Compares purchase amounts across all suppliers for a current period and, optionally, the same
 * period a year earlier. Each query starts from PROVEEDORES and calls COMPRA_PROV_DESGL_2PER once
 * per supplier through a LEFT JOIN. It then drops suppliers without a matching row and sums what
 * remains. The supplier-type breakdown adds a join to TIPOS_PROV and groups by type. Other
 * breakdowns group by the function's own ELEM_ID and NOMBRE, and no breakdown gives one total row.
 * The breakdown results go to TblDetalles and the totals to TblTotales, while AConsulta's tables
 * are set to null.
 */
using System;
using System.Data;
using System.Text;
using BrilalinComun;
using BrilalinInventarios;
using Microsoft.Win32;

namespace BradeMex
{
    public class TmspStrtgyConsComprasPeriodoTodas : ImspStrtgyConsComprasPeriodo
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
        /// Holds the grouped rows from either breakdown query; a totals run leaves it unchanged.
        /// </summary>
        public DataTable TblDetalles
        {
            set;
            get;
        }

        #endregion
        #region ImspStrtgyConsComprasPeriodo Members

        /// <summary>
        /// Same prefix as the other strategies, ending in ComprasPeriodo.
        /// </summary>
        public String LlaveRegistry
        {
            get 
            {
                return "\\" + TmspStrgyVarGlobales.GetInstancia().Sistema + @"\" + 
                       TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + @"\Consultas\ComprasPeriodo";
            }
        }

        public void EjecutarConsulta(
            TmspConsComprasPeriodo AConsulta,
            TmspSesionBD           ASesionBD)
        {                
            // Throws before any state changes when the query kind is not tpcnsltTodos.
            if (AConsulta.TipoConsulta != TmspTiposComunesCompras.
                TmspTipoConsultaCompras.tpcnsltTodos)
            {
                throw new System.ApplicationException(
                    "El tipo de consulta no es el adecuado paraeste persistor."
                );
            }
            
            // These are cleared but not refilled here; the results go to this object's properties.
            AConsulta.TblDesglose = null;
            AConsulta.TblTotales  = null;
            
            DateTime FechaServer, FechaActualIni;
            DateTime FechaActualFin, FechaAnteriorIni, FechaAnteriorFin;

            FechaServer = TmspInfoServerBd.GetFechaHoraServer();

            FechaActualIni   = FechaServer;
            FechaActualFin   = FechaServer;
            
            // Dia uses the server timestamp, Semana, Mes and Anio are filled by ref, and Otro
            // keeps the caller's range.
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

            // Without a comparison, both previous bounds are 1000-01-01; with one, each current
            // bound is mapped by GetFechaAnterior independently.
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
            
            // Supplier type also maps to "P", so the supplier-type branch can regroup per-supplier
            // rows by type in SQL. Any unmapped breakdown leaves the code empty.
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
                    case TmspConsComprasPeriodo.TmspDesgloseReporte.dsglsrprtTipoDeProveedor:
                        TipoDesglose = "P";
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
                // Supplier-type branch: fetches per-supplier totals with code 'P', labels each row
                // with its supplier's TIPO_PROV_ID and type name, then sums by type.
                // V_TIPO_DESGLOSE is not bound here.
                if (AConsulta.TipoDesglose == 
                    TmspConsComprasPeriodo.TmspDesgloseReporte.dsglsrprtTipoDeProveedor)
                {
                    SqlStr.AppendLine("SELECT C.ELEM_ID, C.NOMBRE, ");
                    SqlStr.AppendLine("SUM(C.COMPRA_IMPORTE_PER1) AS COMPRA_CANTIDAD_ACTUAL, ");
                    SqlStr.AppendLine("SUM(C.COMPRA_IMPORTE_PER2) AS COMPRA_CANTIDAD_ANTERIOR, ");
                    SqlStr.AppendLine("0.0 AS PERC ");
                    SqlStr.AppendLine("FROM ");
                    SqlStr.AppendLine("( ");
                    SqlStr.AppendLine("SELECT ");
                    SqlStr.AppendLine("D.TIPO_PROV_ID AS ELEM_ID, ");
                    SqlStr.AppendLine("D.NOMBRE AS NOMBRE, ");
                    SqlStr.AppendLine("B.COMPRA_IMPORTE_PER1, ");
                    SqlStr.AppendLine("B.COMPRA_IMPORTE_PER2, ");
                    SqlStr.AppendLine("B.COMPRA_UNID_PER1, ");
                    SqlStr.AppendLine("B.COMPRA_UNID_PER2, ");
                    SqlStr.AppendLine("B.PROVEEDOR_ID ");
                    SqlStr.AppendLine("FROM ");
                    SqlStr.AppendLine("PROVEEDORES A ");
                    SqlStr.AppendLine("LEFT JOIN ");
                    // A.PROVEEDOR_ID feeds the function, so it runs once for each supplier row in
                    // PROVEEDORES.
                    SqlStr.AppendLine("COMPRA_PROV_DESGL_2PER(A.PROVEEDOR_ID,0,@V_FECHA_INI1,@V_FECHA_FIN1, ");
                    SqlStr.AppendLine("@V_FECHA_INI2,@V_FECHA_FIN2, @V_TIPO_COMPRA, 'P') B ");
                    SqlStr.AppendLine("ON A.PROVEEDOR_ID = B.PROVEEDOR_ID ");
                    // LEFT JOIN keeps suppliers whose TIPO_PROV_ID has no match, giving them a
                    // null ELEM_ID and NOMBRE that group together.
                    SqlStr.AppendLine("LEFT JOIN  ");
                    SqlStr.AppendLine("TIPOS_PROV D ");
                    SqlStr.AppendLine("ON A.TIPO_PROV_ID = D.TIPO_PROV_ID ");
                    // A supplier with no row from the function has a null B.PROVEEDOR_ID, which
                    // COALESCE turns into -1, so the supplier is dropped. Ids of 0 or below are
                    // dropped too.
                    SqlStr.AppendLine(") C WHERE COALESCE(C.PROVEEDOR_ID, -1) > 0 ");
                    SqlStr.AppendLine("GROUP BY C.ELEM_ID, C.NOMBRE ");
                    SqlStr.AppendLine("ORDER BY C.NOMBRE  ");

                    ASesionBD.SetQuery(SqlStr.ToString());

                    ASesionBD.SetQueryParam("V_FECHA_INI1"  , FechaActualIni);
                    ASesionBD.SetQueryParam("V_FECHA_FIN1"  , FechaActualFin);
                    ASesionBD.SetQueryParam("V_FECHA_INI2"  , FechaAnteriorIni);
                    ASesionBD.SetQueryParam("V_FECHA_FIN2"  , FechaAnteriorFin);
                    ASesionBD.SetQueryParam("V_TIPO_COMPRA" , TipoCompra);
                }
                else
                {
                    // Other breakdowns keep the function's own ELEM_ID and NOMBRE, which depend on
                    // V_TIPO_DESGLOSE.
                    SqlStr.AppendLine("SELECT C.ELEM_ID, C.NOMBRE, ");
                    SqlStr.AppendLine("SUM(C.COMPRA_IMPORTE_PER1) AS COMPRA_CANTIDAD_ACTUAL, ");
                    SqlStr.AppendLine("SUM(C.COMPRA_IMPORTE_PER2) AS COMPRA_CANTIDAD_ANTERIOR, ");
                    SqlStr.AppendLine("0.0 AS PERC ");
                    SqlStr.AppendLine("FROM ");
                    SqlStr.AppendLine("( ");
                    SqlStr.AppendLine("SELECT ");
                    SqlStr.AppendLine("B.* ");
                    SqlStr.AppendLine("FROM ");
                    SqlStr.AppendLine("PROVEEDORES A ");
                    SqlStr.AppendLine("LEFT JOIN ");
                    SqlStr.AppendLine("COMPRA_PROV_DESGL_2PER(A.PROVEEDOR_ID,0,@V_FECHA_INI1,@V_FECHA_FIN1, ");
                    // The breakdown code is passed through, so "G", "L" or "a" decides what each
                    // row describes.
                    SqlStr.AppendLine("@V_FECHA_INI2,@V_FECHA_FIN2, @V_TIPO_COMPRA, @V_TIPO_DESGLOSE) B ");
                    SqlStr.AppendLine("ON A.PROVEEDOR_ID = B.PROVEEDOR_ID ");
                    SqlStr.AppendLine(") C WHERE COALESCE(C.PROVEEDOR_ID, -1) > 0 ");
                    // Groups across all suppliers. For example, two suppliers both buying into
                    // warehouse 3 with current amounts 100 and 50 give a single warehouse-3 row of
                    // 150.
                    SqlStr.AppendLine("GROUP BY C.ELEM_ID, C.NOMBRE ");
                    SqlStr.AppendLine("ORDER BY C.NOMBRE ");

                    ASesionBD.SetQuery(SqlStr.ToString());

                    ASesionBD.SetQueryParam("V_FECHA_INI1"  , FechaActualIni);
                    ASesionBD.SetQueryParam("V_FECHA_FIN1"  , FechaActualFin);
                    ASesionBD.SetQueryParam("V_FECHA_INI2"  , FechaAnteriorIni);
                    ASesionBD.SetQueryParam("V_FECHA_FIN2"  , FechaAnteriorFin);
                    ASesionBD.SetQueryParam("V_TIPO_COMPRA" , TipoCompra);
                    ASesionBD.SetQueryParam("V_TIPO_DESGLOSE", TipoDesglose);
                }

                // Both breakdown queries fill TblDetalles and return before the totals query is
                // built.
                TblDetalles   = ASesionBD.EjecutarQueryVista();
                return;
            } 

            // Totals path: runs the same per-supplier join with code 'P' and no GROUP BY, so
            // everything sums into one row.
            SqlStr.AppendLine("SELECT ");
            SqlStr.AppendLine("SUM(C.COMPRA_IMPORTE_PER1) AS COMPRA_CANTIDAD_ACTUAL, ");
            SqlStr.AppendLine("SUM(C.COMPRA_IMPORTE_PER2) AS COMPRA_CANTIDAD_ANTERIOR, ");
            SqlStr.AppendLine("0.0 AS PERC ");
            SqlStr.AppendLine("FROM ");
            SqlStr.AppendLine("( ");
            SqlStr.AppendLine("SELECT ");
            SqlStr.AppendLine("B.* ");
            SqlStr.AppendLine("FROM ");
            SqlStr.AppendLine("PROVEEDORES A ");
            SqlStr.AppendLine("LEFT JOIN ");
            SqlStr.AppendLine("COMPRA_PROV_DESGL_2PER(A.PROVEEDOR_ID,0,@V_FECHA_INI1,@V_FECHA_FIN1, ");
            SqlStr.AppendLine("@V_FECHA_INI2,@V_FECHA_FIN2, @V_TIPO_COMPRA, 'P') B ");
            SqlStr.AppendLine("ON A.PROVEEDOR_ID = B.PROVEEDOR_ID ");
            // The same filter as the breakdown queries drops suppliers with no matching row.
            SqlStr.AppendLine(") C WHERE COALESCE(C.PROVEEDOR_ID, -1) > 0 ");

            ASesionBD.SetQuery(SqlStr.ToString());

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
