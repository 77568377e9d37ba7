/*
 * Reads the purchase history of one article from the company database: one row per supplier price
 * record, joined to its last purchase, the supplier, the purchase detail, the currency and the
 * article. A nonzero month count keeps only purchases on or after that many months before the
 * server's current date; zero leaves the history unbounded. The query runs inside a transaction on
 * the session taken at construction.
 */
using System;
using System.Text;
using System.Data;

using BrilalinComun;
using BrilalinInventarios;

namespace BradeMex
{
    public class TmspPersCompras : TmspPersistor
    {
        public TmspPersCompras()
        {
            // The session comes from the global variables singleton under the name "Empresa".
            FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
        }

        public DataTable GetUltimasCompras(TmspBoArticulo AArt, int ANumMeses)
        {
            DataTable ldt;
            StringBuilder ldtSql = new StringBuilder();
            DateTime ldtFecha = TmspInfoServerBd.GetFechaHoraServer();

            // For example, ANumMeses 3 moves the cutoff three months back from the server
            // date-time; a negative value would move it forward.
            if (ANumMeses != 0)
                ldtFecha = ldtFecha.AddMonths(-ANumMeses);

            try
            {
                //Inicia la operación con la bd.
                ConfigTransaction();
                base.StartTransaction(this);

                ldtSql.AppendLine("SELECT C.NOMBRE, B.FECHA_COM, D.PRECIO_UNITARIO AS PRECIO_UNIDAD_COMPRA, D.PCTJE_DSCTO,");
                ldtSql.AppendLine("D.UMED AS UNIDAD_COMPRA, D.CONTENIDO_UMED, A.PROVEEDOR_ID,");
                // This is the price per content unit: a purchase price of 120 with CONTENIDO_UMED
                // 12 gives 10.
                ldtSql.AppendLine("D.PRECIO_UNITARIO / D.CONTENIDO_UMED AS PRECIO_UNITARIO,");
                // DECODE yields 'S' when GET_POLS_DSCTO_VOL_CM returns any row and 'N' when it
                // returns none.
                ldtSql.AppendLine("(SELECT DECODE(COUNT(*),0,'N','S') FROM");
                ldtSql.AppendLine("GET_POLS_DSCTO_VOL_CM(A.PROVEEDOR_ID, A.ARTICULO_ID,");
                ldtSql.AppendLine("CURRENT_DATE, 1)) AS APLICA_POL_DSCTO, E.SIMBOLO AS MONEDA, F.UNIDAD_VENTA ");
                ldtSql.AppendLine("FROM PRECIOS_COMPRA A");

                ldtSql.AppendLine("LEFT JOIN");
                ldtSql.AppendLine("GET_INFO_ULTCOM(A.ARTICULO_ID, A.PROVEEDOR_ID) B");
                ldtSql.AppendLine("ON A.PROVEEDOR_ID = B.PROVEEDOR_ID AND A.ARTICULO_ID = B.ARTICULO_ID");
                ldtSql.AppendLine("LEFT JOIN");
                ldtSql.AppendLine("PROVEEDORES C ON A.PROVEEDOR_ID = C.PROVEEDOR_ID");
                ldtSql.AppendLine("LEFT JOIN ");
                ldtSql.AppendLine("DOCTOS_CM_DET D ON B.DOCTO_CM_DET_COM_ID = D.DOCTO_CM_DET_ID");
                ldtSql.AppendLine("LEFT JOIN");
                ldtSql.AppendLine("MONEDAS E ON C.MONEDA_ID = E.MONEDA_ID");
                ldtSql.AppendLine("LEFT JOIN");
                ldtSql.AppendLine("ARTICULOS F ON A.ARTICULO_ID = F.ARTICULO_ID");

                // Requiring PRECIO_UNITARIO drops supplier rows whose left join found no purchase
                // detail.
                ldtSql.AppendLine("WHERE A.ARTICULO_ID = @ARTICULO_ID AND D.PRECIO_UNITARIO IS NOT NULL ");

                if (ANumMeses != 0)
                    ldtSql.AppendLine("AND B.FECHA_COM >= @FECHA");

                ldtSql.AppendLine("ORDER BY B.FECHA_COM DESC");

                FSesionBD.SetQuery(ldtSql.ToString());

                FSesionBD.SetQueryParamAsId("ARTICULO_ID", AArt.Id);

                // FECHA is bound only when the matching AND clause was appended, which keeps the
                // SQL and its parameters in step.
                if (ANumMeses != 0)
                    FSesionBD.SetQueryParam("FECHA", ldtFecha);

                ldt = FSesionBD.EjecutarQueryVista();

                base.CommitTransaction(this);
            }
            catch (ApplicationException)
            {
                FSesionBD.RollbackTransaction(this);
                throw;
            }
            return ldt;
        }
    }
}
