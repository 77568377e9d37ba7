/*
 * Runs the year-to-date purchases report across all suppliers, with a semester split and an
 * optional prior-year comparison. EjecutarConsulta derives up to four date ranges from
 * AConsulta.FechaFinalPeriodoActual and maps purchase type and filter to one-letter codes. It
 * builds one SQL text that LEFT JOINs PROVEEDORES with COMPRA_PROV_DESGL_MESES for each supplier
 * and sums six monthly columns over the joined rows. The text runs once per range through
 * ASesionBD, filling the four DataTable properties that the caller reads afterwards.
 */
namespace BradeMex
{
    using System;
    using System.Data;
    using System.Text;
    using BrilalinComun;
    
    public class TmspStrtgyConsComprasAnioTodas: ImspStrtgyConsComprasAnio
    {
        #region "Implementación de metodos que función como iteradores del collection de datos del reporte"

        /// <summary>
        /// Six monthly sums, COMPRA_1 to COMPRA_6, for the current first semester over all
        /// suppliers; every run that passes the type check assigns it.
        /// </summary>
        public DataTable TblDetalleActualSemestre1 { get; set; }

        /// <summary>
        /// Current second-semester sums; assigned only when the end date's month is after June.
        /// </summary>
        public DataTable TblDetalleActualSemestre2 { get; set; }

        /// <summary>
        /// Prior-year first-semester sums; assigned only when AConsulta.CompararAnioAnterior is
        /// true.
        /// </summary>
        public DataTable TblDetalleAnteriorSemestre1 { get; set; }

        /// <summary>
        /// Prior-year second-semester sums; assigned only when comparing with the prior year and
        /// the end date's month is after June.
        /// </summary>
        public DataTable TblDetalleAnteriorSemestre2 { get; set; }

        #endregion

        #region "Implementación de miembros de la interface ImspStrtgyConsComprasAnio"
        
        /// <summary>
        /// Settings key shaped as \&lt;Sistema&gt;\&lt;Usuario.Nombre&gt;\Consultas\ComprasAnio,
        /// read from the global singleton on each access.
        /// </summary>
        public string LlaveRegistry
        {
            get
            {
                return @"\" + TmspStrgyVarGlobales.GetInstancia().Sistema + @"\" + 
                        TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre + @"\Consultas\ComprasAnio";
            }
        }

        public void EjecutarConsulta(TmspConsComprasAnio AConsulta, TmspSesionBD ASesionBD)
        {
            // Only the all-suppliers query type is accepted; anything else raises an
            // ApplicationException before the database is touched.
            if (AConsulta.TipoConsulta != TmspTiposComunesCompras.TmspTipoConsultaCompras.tpcnsltTodos)
            {
                throw new ApplicationException("El tipo de consulta no es el adecuado para" + 
                        "este persistor.");
            }

            // All ranges hang on this date, and a month after June adds a second semester.
            DateTime lfecha = AConsulta.FechaFinalPeriodoActual;
            
            DateTime lFechaInicioActualSemestre1;
            DateTime lFechaFinalActualSemestre1;
            DateTime lFechaInicioAnteriorSemestre1;
            DateTime lFechaFinalAnteriorSemestre1;

            
            // Default values keep the compiler's definite-assignment rule satisfied; these bounds
            // are only meaningful on the after-June path.
            DateTime lFechaInicioActualSemestre2 = new DateTime();
            DateTime lFechaFinalActualSemestre2 = new DateTime();
            DateTime lFechaInicioAnteriorSemestre2 = new DateTime();
            DateTime lFechaFinalAnteriorSemestre2 = new DateTime();
      
            // An end date in October gives January 1 to June 30 plus July 1 to that date. An end
            // date in March gives a single range from January 1 to that date. Prior-year bounds
            // come from TmspPeriodoDeFechas.GetFechaAnterior applied to each current bound.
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
      
            // Neta maps to "N" and Bruta to "B"; other values leave an empty purchase code.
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
            if (AConsulta.FiltrarConsulta)
            {
                // Beyond "G", "L" and lowercase "a", this switch maps tipo de proveedor to "P",
                // the same code used when filtering is off. Unmatched filter types leave the code
                // empty.
                switch (AConsulta.TipoFiltro)
                {
                    case TmspConsComprasAnio.TmspFiltroConsulta.fltrcnsltGrupoDeLineas:
                        filtro = "G";
                        break;
                    case TmspConsComprasAnio.TmspFiltroConsulta.fltrcnsltLineaDeArticulos:
                        filtro = "L";
                        break;
                    case TmspConsComprasAnio.TmspFiltroConsulta.fltrcnsltTipoDeProveedor:
                        filtro = "P";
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
            
            StringBuilder lsqlqry = new StringBuilder();
            lsqlqry.AppendLine("SELECT ");
            lsqlqry.AppendLine("SUM(B.COMPRA_IMPORTE_MES1) AS COMPRA_1,");
            lsqlqry.AppendLine("SUM(B.COMPRA_IMPORTE_MES2) AS COMPRA_2,");
            lsqlqry.AppendLine("SUM(B.COMPRA_IMPORTE_MES3) AS COMPRA_3,");
            lsqlqry.AppendLine("SUM(B.COMPRA_IMPORTE_MES4) AS COMPRA_4,");
            lsqlqry.AppendLine("SUM(B.COMPRA_IMPORTE_MES5) AS COMPRA_5,");
            lsqlqry.AppendLine("SUM(B.COMPRA_IMPORTE_MES6) AS COMPRA_6");
            // The supplier id comes from each PROVEEDORES row instead of a parameter, so no
            // V_PROVEEDOR_ID is bound below.
            lsqlqry.AppendLine("FROM PROVEEDORES A");
            lsqlqry.AppendLine("LEFT JOIN");
            lsqlqry.AppendLine("COMPRA_PROV_DESGL_MESES(A.PROVEEDOR_ID, @V_ALMACEN_ID, @V_FECHA_INI, @V_FECHA_FIN,");
            lsqlqry.AppendLine("@V_TIPO_COMPRA, @V_TIPO_DESGLOSE) B");
            lsqlqry.AppendLine("ON A.PROVEEDOR_ID = B.PROVEEDOR_ID ");
            
            if (AConsulta.FiltrarConsulta)
            {                                
                // A supplier-type filter tests TIPO_PROV_ID on PROVEEDORES; every other filter
                // tests ELEM_ID from the function result.
                if (AConsulta.TipoFiltro == TmspConsComprasAnio.TmspFiltroConsulta.fltrcnsltTipoDeProveedor)
                {
                    lsqlqry.AppendLine("WHERE A.TIPO_PROV_ID = @V_ELEMENTO");
                } 
                else
                {
                    lsqlqry.AppendLine("WHERE B.ELEM_ID = @V_ELEMENTO");
                }                                            
            }

            // Each run sets the SQL, rebinds dates, warehouse 0, purchase and breakdown codes, and
            // V_ELEMENTO when filtering, then executes.
            ASesionBD.SetQuery(lsqlqry.ToString());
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

            // This month test matches the date split, so the second-semester bounds used here were
            // set.
            if (lfecha.Month > 6)
            {
                ASesionBD.SetQuery(lsqlqry.ToString());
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
            
            // The prior-year runs keep the same SQL and codes and swap in the prior-year bounds.
            if (AConsulta.CompararAnioAnterior)
            {
                // Obtiene el detalle del primer semestre del año anterior.
                ASesionBD.SetQuery(lsqlqry.ToString());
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
