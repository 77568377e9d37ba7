/*
 * Runs the year-to-date purchases report for one supplier. It splits the year into semesters and,
 * when asked, repeats each range for the prior year. EjecutarConsulta derives up to four date
 * ranges from AConsulta.FechaFinalPeriodoActual and maps the purchase type and filter choice to
 * one-letter codes. It then builds one SQL text over COMPRA_PROV_DESGL_MESES that returns six
 * monthly sums. That text runs once per range through ASesionBD, and each result goes into one of
 * the four DataTable properties, which the caller reads afterwards.
 */
namespace BradeMex
{
    using System;
    using System.Data;
    using System.Text;
    using BrilalinComun;
    
    public class TmspStrtgyConsComprasAnioProveedor: ImspStrtgyConsComprasAnio
    {
        #region "Implementación de metodos que función como iteradores del collection de datos del reporte"

        /// <summary>
        /// Six monthly sums, COMPRA_1 to COMPRA_6, for the first semester of the current year;
        /// every EjecutarConsulta that passes the type check assigns it.
        /// </summary>
        public DataTable TblDetalleActualSemestre1 { get; set; }

        /// <summary>
        /// Second-semester sums for the current year; assigned only when the end date's month is
        /// after June.
        /// </summary>
        public DataTable TblDetalleActualSemestre2 { get; set; }

        /// <summary>
        /// First-semester sums for the prior year; assigned only when
        /// AConsulta.CompararAnioAnterior is true.
        /// </summary>
        public DataTable TblDetalleAnteriorSemestre1 { get; set; }

        /// <summary>
        /// Second-semester sums for the prior year; assigned only when comparing with the prior
        /// year and the end date's month is after June.
        /// </summary>
        public DataTable TblDetalleAnteriorSemestre2 { get; set; }

        #endregion
        
        #region "Implementación de miembros de la interface ImspStrtgyConsComprasAnio"
        
        /// <summary>
        /// Settings key shaped as
        /// \&lt;Sistema&gt;\&lt;Usuario.Nombre&gt;\Consultas\ComprasAnioProveedor, read from the
        /// global singleton on each access.
        /// </summary>
        public string LlaveRegistry
        {
            get
            {
                return @"\" + TmspStrgyVarGlobales.GetInstancia().Sistema + @"\" + 
                        TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + @"\Consultas\ComprasAnioProveedor";
            }
        }

        public void EjecutarConsulta(TmspConsComprasAnio AConsulta, TmspSesionBD ASesionBD)
        {
            // Any query that is not a supplier query is rejected with an ApplicationException
            // before any database call.
            if (AConsulta.TipoConsulta != TmspTiposComunesCompras.TmspTipoConsultaCompras.tpcnsltProveedor)
            {
                throw new ApplicationException("El tipo de consulta no es el adecuado para" + 
                        "este persistor.");
            }

            // Every range is derived from this one date, and its month decides whether one or two
            // semesters are queried.
            DateTime lfecha = AConsulta.FechaFinalPeriodoActual;
            
            DateTime lFechaInicioActualSemestre1;
            DateTime lFechaFinalActualSemestre1;
            DateTime lFechaInicioAnteriorSemestre1;
            DateTime lFechaFinalAnteriorSemestre1;

            
            // The second-semester bounds start as the default DateTime so they are definitely
            // assigned; they are filled and used only on the after-June path.
            DateTime lFechaInicioActualSemestre2 = new DateTime();
            DateTime lFechaFinalActualSemestre2 = new DateTime();
            DateTime lFechaInicioAnteriorSemestre2 = new DateTime();
            DateTime lFechaFinalAnteriorSemestre2 = new DateTime();
      
            // An end date in September gives semester 1 from January 1 to June 30 and semester 2
            // from July 1 to that end date. An end date in April gives only semester 1, from
            // January 1 to that date. Each prior-year bound comes from passing the matching
            // current bound to TmspPeriodoDeFechas.GetFechaAnterior.
            if (lfecha.Month > 6)
            {                
                lFechaInicioActualSemestre1 = new DateTime(lfecha.Year, 1, 1);
                lFechaFinalActualSemestre1 = new DateTime(lfecha.Year, 6, 30);

                lFechaInicioAnteriorSemestre1 = TmspPeriodoDeFechas.GetFechaAnterior(lFechaInicioActualSemestre1);
                lFechaFinalAnteriorSemestre1 = TmspPeriodoDeFechas.GetFechaAnterior(lFechaFinalActualSemestre1);
                                                
                lFechaInicioActualSemestre2 = new DateTime(lfecha.Year, 7, 1);
                lFechaFinalActualSemestre2 = lfecha;

                lFechaInicioAnteriorSemestre2 = TmspPeriodoDeFechas.GetFechaAnterior(lFechaInicioActualSemestre2);
                lFechaFinalAnteriorSemestre2 = TmspPeriodoDeFechas.GetFechaAnterior(lFechaFinalActualSemestre2);
            }
            else
            {
                lFechaInicioActualSemestre1 = new DateTime(lfecha.Year, 1, 1);
                lFechaFinalActualSemestre1 = lfecha;
                
                lFechaInicioAnteriorSemestre1 = TmspPeriodoDeFechas.GetFechaAnterior(lFechaInicioActualSemestre1);
                lFechaFinalAnteriorSemestre1 = TmspPeriodoDeFechas.GetFechaAnterior(lFechaFinalActualSemestre1);
            }
            
            string tipoCompra = string.Empty;
      
            // Neta maps to "N" and Bruta to "B"; any other value leaves V_TIPO_COMPRA as an empty
            // string.
            switch(AConsulta.TipoCompra)
            {
                case TmspConsComprasAnio.TmspTipoCompra.tpcmprNeta:
                    tipoCompra = "N";
                    break;
                case TmspConsComprasAnio.TmspTipoCompra.tpcmprBruta:
                    tipoCompra = "B";
                    break;
            }

            string filtro = string.Empty;
            // With filtering on, grupo de líneas gives "G", línea de artículos "L" and almacén a
            // lowercase "a"; any other filter type leaves the code empty. Without filtering the
            // breakdown code is "P".
            if (AConsulta.FiltrarConsulta)
            {
                switch (AConsulta.TipoFiltro)
                {
                    case TmspConsComprasAnio.TmspFiltroConsulta.fltrcnsltGrupoDeLineas:
                        filtro = "G";
                        break;
                    case TmspConsComprasAnio.TmspFiltroConsulta.fltrcnsltLineaDeArticulos:
                        filtro = "L";
                        break;
                    case TmspConsComprasAnio.TmspFiltroConsulta.fltrcnsltAlmacen:
                        filtro = "a";
                        break;
                }
            }
            else
            {
                filtro = "P";
            }
            
            // One SQL text serves all four runs; only the date parameters change between them.
            StringBuilder lsqlqry = new StringBuilder();
            lsqlqry.AppendLine("SELECT ");
            lsqlqry.AppendLine("SUM(A.COMPRA_IMPORTE_MES1) AS COMPRA_1,");
            lsqlqry.AppendLine("SUM(A.COMPRA_IMPORTE_MES2) AS COMPRA_2,");
            lsqlqry.AppendLine("SUM(A.COMPRA_IMPORTE_MES3) AS COMPRA_3,");
            lsqlqry.AppendLine("SUM(A.COMPRA_IMPORTE_MES4) AS COMPRA_4,");
            lsqlqry.AppendLine("SUM(A.COMPRA_IMPORTE_MES5) AS COMPRA_5,");
            lsqlqry.AppendLine("SUM(A.COMPRA_IMPORTE_MES6) AS COMPRA_6 ");
            lsqlqry.AppendLine("FROM ");
            lsqlqry.AppendLine("COMPRA_PROV_DESGL_MESES(@V_PROVEEDOR_ID, @V_ALMACEN_ID, @V_FECHA_INI, ");
            lsqlqry.AppendLine("@V_FECHA_FIN,");
            lsqlqry.AppendLine("@V_TIPO_COMPRA, @V_TIPO_DESGLOSE) A ");

            // The WHERE clause and the V_ELEMENTO binding are guarded by the same FiltrarConsulta
            // test, so the SQL and its parameters stay in step.
            if (AConsulta.FiltrarConsulta)
            {
                lsqlqry.AppendLine("WHERE A.ELEM_ID = @V_ELEMENTO");
            }

            // Each run sets the query, binds every parameter again with the warehouse fixed at 0,
            // and then executes; this pattern repeats below with other dates.
            ASesionBD.SetQuery(lsqlqry.ToString());
            ASesionBD.SetQueryParam("V_PROVEEDOR_ID", AConsulta.ProveedorId);
            ASesionBD.SetQueryParam("V_FECHA_INI", lFechaInicioActualSemestre1);
            ASesionBD.SetQueryParam("V_FECHA_FIN", lFechaFinalActualSemestre1);
            ASesionBD.SetQueryParam("V_ALMACEN_ID", 0);
            ASesionBD.SetQueryParam("V_TIPO_COMPRA", tipoCompra);
            ASesionBD.SetQueryParam("V_TIPO_DESGLOSE", filtro);

            if (AConsulta.FiltrarConsulta)
            {
                ASesionBD.SetQueryParam("V_ELEMENTO", AConsulta.IdFiltro);
            }

            this.TblDetalleActualSemestre1 = ASesionBD.EjecutarQueryVista();

            // This is the same month test as the date split above, so the second-semester bounds
            // used here are the filled ones.
            if (lfecha.Month > 6)
            {
                
                ASesionBD.SetQuery(lsqlqry.ToString());
                ASesionBD.SetQueryParam("V_PROVEEDOR_ID", AConsulta.ProveedorId);
                ASesionBD.SetQueryParam("V_FECHA_INI", lFechaInicioActualSemestre2);
                ASesionBD.SetQueryParam("V_FECHA_FIN", lFechaFinalActualSemestre2);
                ASesionBD.SetQueryParam("V_ALMACEN_ID", 0);
                ASesionBD.SetQueryParam("V_TIPO_COMPRA", tipoCompra);
                ASesionBD.SetQueryParam("V_TIPO_DESGLOSE", filtro);
                
                if (AConsulta.FiltrarConsulta)
                {
                    ASesionBD.SetQueryParam("V_ELEMENTO", AConsulta.IdFiltro);
                }

                this.TblDetalleActualSemestre2 = ASesionBD.EjecutarQueryVista();
            }
            
            // The prior-year runs reuse the purchase and breakdown codes and the same SQL,
            // changing only the date range.
            if (AConsulta.CompararAnioAnterior)
            {
                // Obtiene el detalle del primer semestre del año anterior.
                ASesionBD.SetQuery(lsqlqry.ToString());
                ASesionBD.SetQueryParam("V_PROVEEDOR_ID", AConsulta.ProveedorId);
                ASesionBD.SetQueryParam("V_FECHA_INI", lFechaInicioAnteriorSemestre1);
                ASesionBD.SetQueryParam("V_FECHA_FIN", lFechaFinalAnteriorSemestre1);
                ASesionBD.SetQueryParam("V_ALMACEN_ID", 0);
                ASesionBD.SetQueryParam("V_TIPO_COMPRA", tipoCompra);
                ASesionBD.SetQueryParam("V_TIPO_DESGLOSE", filtro);

                if (AConsulta.FiltrarConsulta)
                {
                    ASesionBD.SetQueryParam("V_ELEMENTO", AConsulta.IdFiltro);
                }

                this.TblDetalleAnteriorSemestre1 = ASesionBD.EjecutarQueryVista();
                
                if (lfecha.Month > 6)
                {
                    // Obtiene el detalle del segundo semestre del año anterior.
                    ASesionBD.SetQuery(lsqlqry.ToString());
                    ASesionBD.SetQueryParam("V_PROVEEDOR_ID", AConsulta.ProveedorId);
                    ASesionBD.SetQueryParam("V_FECHA_INI", lFechaInicioAnteriorSemestre2);
                    ASesionBD.SetQueryParam("V_FECHA_FIN", lFechaFinalAnteriorSemestre2);
                    ASesionBD.SetQueryParam("V_ALMACEN_ID", 0);
                    ASesionBD.SetQueryParam("V_TIPO_COMPRA", tipoCompra);
                    ASesionBD.SetQueryParam("V_TIPO_DESGLOSE", filtro);

                    if (AConsulta.FiltrarConsulta)
                    {
                        ASesionBD.SetQueryParam("V_ELEMENTO", AConsulta.IdFiltro);
                    }

                    this.TblDetalleAnteriorSemestre2 = ASesionBD.EjecutarQueryVista();
                }
            }
        }
        #endregion
    }
}
