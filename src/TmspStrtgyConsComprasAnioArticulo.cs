/*
 * Builds and runs the yearly purchases query for one article, split into half-year windows. It
 * rejects any query not of the article type, derives the date windows from
 * FechaFinalPeriodoActual, maps the purchase type and filter to one-letter codes, and runs the
 * same SQL text up to four times on the caller's session with different dates. Results land in
 * four DataTable properties for the current and previous year's first and second halves. The
 * second-half tables are filled only when the end month is after June, and the previous-year ones
 * only when CompararAnioAnterior is set; tables not refilled keep what they held before.
 */
namespace BradeMex {
  using System;
  using System.Data;
  using System.Text;
  using BrilalinComun;

  public class TmspStrtgyConsComprasAnioArticulo
    : ImspStrtgyConsComprasAnio {

    public
      DataTable TblDetalleActualSemestre1 { get; set; }
    public
      DataTable TblDetalleActualSemestre2 { get; set; }
    public
      DataTable TblDetalleAnteriorSemestre1 { get; set; }
    public
      DataTable TblDetalleAnteriorSemestre2 { get; set; }

    /// <summary>
    /// Rebuilt on every read from the global system name and current user name, so the key follows
    /// the logged-in user.
    /// </summary>
    public
      string LlaveRegistry
    {
      get {
        return
          "\\" + TmspStrgyVarGlobales.GetInstancia().Sistema + "\\" +
            TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre +
            "\\Consultas\\ComprasAnioArticulo";
      }
    }

    public
      void EjecutarConsulta(TmspConsComprasAnio AConsulta,
      TmspSesionBD ASesionBD)
    {
      // The type check comes before any date work or query.
      if (AConsulta.TipoConsulta !=
        TmspTiposComunesCompras.TmspTipoConsultaCompras.tpcnsltArticulo) {
        throw new ApplicationException(
          "El tipo de consulta no es el adecuado para" +
            "este persistor.");
      }

      // Example: an end day in September gives a first window from January 1 to June 30 and a
      // second from July 1 to that end day; an end day in April gives a single window from January
      // 1 to that day. Previous-year bounds come from GetFechaAnterior on each current bound.
      DateTime fechaFinal = AConsulta.FechaFinalPeriodoActual;
      DateTime fechaIniAnioAct;
      DateTime fechaFinAnioAct;
      // These start at the default value so they count as assigned; they keep it when the end
      // month is June or earlier, because they are only used when it is later.
      DateTime fechaIniSegSemestreAct = new DateTime();
      DateTime fechaFinSegSemestreAct = new DateTime();
      DateTime fechaIniAnioAnterior;
      DateTime fechaFinAnioAnterior;
      DateTime fechaIniSegSemestreAnterior = new DateTime();
      DateTime fechaFinSegSemestreAnterior = new DateTime();
      if (fechaFinal.Month > 6) {
        fechaIniAnioAct = new DateTime(fechaFinal.Year, 1, 1);
        fechaFinAnioAct = new DateTime(fechaFinal.Year, 06, 30);
        fechaIniAnioAnterior =
          TmspPeriodoDeFechas.GetFechaAnterior(fechaIniAnioAct);
        fechaFinAnioAnterior =
          TmspPeriodoDeFechas.GetFechaAnterior(fechaFinAnioAct);
        fechaIniSegSemestreAct = new DateTime(fechaFinal.Year, 07, 1);
        fechaFinSegSemestreAct = AConsulta.FechaFinalPeriodoActual;
        fechaIniSegSemestreAnterior =
          TmspPeriodoDeFechas.GetFechaAnterior(fechaIniSegSemestreAct);
        fechaFinSegSemestreAnterior =
          TmspPeriodoDeFechas.GetFechaAnterior(fechaFinSegSemestreAct);
      }
      else {
        fechaIniAnioAct = new DateTime(fechaFinal.Year, 1, 1);
        fechaFinAnioAct = AConsulta.FechaFinalPeriodoActual;
        fechaIniAnioAnterior =
          TmspPeriodoDeFechas.GetFechaAnterior(fechaIniAnioAct);
        fechaFinAnioAnterior =
          TmspPeriodoDeFechas.GetFechaAnterior(fechaFinAnioAct);
      }

      // Any other TipoCompra leaves an empty string, which is still passed to the query.
      string tipoCompra = string.Empty;
      switch (AConsulta.TipoCompra) {
        case TmspConsComprasAnio.TmspTipoCompra.tpcmprNeta:
          tipoCompra = "N";
          break;
        case TmspConsComprasAnio.TmspTipoCompra.tpcmprBruta:
          tipoCompra = "B";
          break;
      }
      string tipoDesglose = string.Empty;
      // Filtered queries use the lowercase codes "t" or "a", and any other filter leaves an empty
      // code; unfiltered queries use "A".
      if (AConsulta.FiltrarConsulta) {
        switch(AConsulta.TipoFiltro){
          case TmspConsComprasAnio.TmspFiltroConsulta.fltrcnsltTipoDeProveedor:
            tipoDesglose = "t";
            break;
          case TmspConsComprasAnio.TmspFiltroConsulta.fltrcnsltAlmacen:
            tipoDesglose = "a";
            break;
        }
      } else {
        tipoDesglose = "A"; //por articulo
      }

      // The query sums six numbered columns with this prefix, so both prefixes must exist with
      // suffixes 1 to 6; with no GROUP BY, each run returns one row of COMPRA_1 to COMPRA_6.
      string elemMes = "COMPRA_IMPORTE_MES";
      if (AConsulta.TipoDatosConsulta == TmspTiposComunesCompras.TmspTipoDatosConsulta.tpdtscnsltUnidades) {
        elemMes = "COMPRA_UNID_MES";
      }

      StringBuilder sbQuery = new StringBuilder();
      sbQuery.AppendLine("SELECT ");
      sbQuery.Append("SUM(A.").Append(elemMes).AppendLine("1) AS COMPRA_1,");
      sbQuery.Append("SUM(A.").Append(elemMes).AppendLine("2) AS COMPRA_2,");
      sbQuery.Append("SUM(A.").Append(elemMes).AppendLine("3) AS COMPRA_3,");
      sbQuery.Append("SUM(A.").Append(elemMes).AppendLine("4) AS COMPRA_4,");
      sbQuery.Append("SUM(A.").Append(elemMes).AppendLine("5) AS COMPRA_5,");
      sbQuery.Append("SUM(A.").Append(elemMes).AppendLine("6) AS COMPRA_6 ");
      sbQuery.AppendLine("FROM ");
      sbQuery.AppendLine("COMPRA_ART_DESGL_MESES(@V_ARTICULO_ID, ");
      sbQuery.AppendLine("@V_ALMACEN_ID, @V_FECHA_INI, ");
      sbQuery.AppendLine("@V_FECHA_FIN,");
      sbQuery.AppendLine("@V_TIPO_COMPRA, @V_TIPO_DESGLOSE) A ");

      // The WHERE clause and the V_ELEMENTO parameter are added under the same condition, so text
      // and parameters stay matched.
      if (AConsulta.FiltrarConsulta) {
        sbQuery.AppendLine("WHERE A.ELEM_ID = @V_ELEMENTO");
      }
      string strTSQLCompraAnio = sbQuery.ToString();

      // Each run below sets the text first and then every parameter again before executing.
      ASesionBD.SetQuery(strTSQLCompraAnio);
      ASesionBD.SetQueryParam("V_ARTICULO_ID", AConsulta.ArticuloId);
      ASesionBD.SetQueryParam("V_FECHA_INI", fechaIniAnioAct);
      ASesionBD.SetQueryParam("V_FECHA_FIN", fechaFinAnioAct);
      ASesionBD.SetQueryParam("V_ALMACEN_ID", 0);
      ASesionBD.SetQueryParam("V_TIPO_COMPRA", tipoCompra);
      ASesionBD.SetQueryParam("V_TIPO_DESGLOSE", tipoDesglose);

      if (AConsulta.FiltrarConsulta) {
        ASesionBD.SetQueryParam("V_ELEMENTO", AConsulta.IdFiltro);
      }

      TblDetalleActualSemestre1 = ASesionBD.EjecutarQueryVista();
      // The second-half run uses the window from July 1 to the end date.
      if (fechaFinal.Month > 6) {
        ASesionBD.SetQuery(strTSQLCompraAnio);
        ASesionBD.SetQueryParam("V_ARTICULO_ID", AConsulta.ArticuloId);
        ASesionBD.SetQueryParam("V_FECHA_INI", fechaIniSegSemestreAct);
        ASesionBD.SetQueryParam("V_FECHA_FIN", fechaFinSegSemestreAct);
        ASesionBD.SetQueryParam("V_ALMACEN_ID", 0);
        ASesionBD.SetQueryParam("V_TIPO_COMPRA", tipoCompra);
        ASesionBD.SetQueryParam("V_TIPO_DESGLOSE", tipoDesglose);
        if (AConsulta.FiltrarConsulta) {
          ASesionBD.SetQueryParam("V_ELEMENTO", AConsulta.IdFiltro);
        }
        TblDetalleActualSemestre2 = ASesionBD.EjecutarQueryVista();
      }

      // These runs repeat the current ones with the previous-year bounds, again adding a second
      // half only when the end month is after June.
      if (AConsulta.CompararAnioAnterior) {
        ASesionBD.SetQuery(strTSQLCompraAnio);
        ASesionBD.SetQueryParam("V_ARTICULO_ID", AConsulta.ArticuloId);
        ASesionBD.SetQueryParam("V_FECHA_INI", fechaIniAnioAnterior);
        ASesionBD.SetQueryParam("V_FECHA_FIN", fechaFinAnioAnterior);
        ASesionBD.SetQueryParam("V_ALMACEN_ID", 0);
        ASesionBD.SetQueryParam("V_TIPO_COMPRA", tipoCompra);
        ASesionBD.SetQueryParam("V_TIPO_DESGLOSE", tipoDesglose);
        if (AConsulta.FiltrarConsulta) {
          ASesionBD.SetQueryParam("V_ELEMENTO", AConsulta.IdFiltro);
        }
        TblDetalleAnteriorSemestre1 = ASesionBD.EjecutarQueryVista();
        if (fechaFinal.Month > 6) {
          ASesionBD.SetQuery(strTSQLCompraAnio);
          ASesionBD.SetQueryParam("V_ARTICULO_ID", AConsulta.ArticuloId);
          ASesionBD.SetQueryParam("V_FECHA_INI", fechaIniSegSemestreAnterior);
          ASesionBD.SetQueryParam("V_FECHA_FIN", fechaFinSegSemestreAnterior);
          ASesionBD.SetQueryParam("V_ALMACEN_ID", 0);
          ASesionBD.SetQueryParam("V_TIPO_COMPRA", tipoCompra);
          ASesionBD.SetQueryParam("V_TIPO_DESGLOSE", tipoDesglose);
          if (AConsulta.FiltrarConsulta) {
            ASesionBD.SetQueryParam("V_ELEMENTO", AConsulta.IdFiltro);
          }
          TblDetalleAnteriorSemestre2 = ASesionBD.EjecutarQueryVista();
        }
      }
    }
  }
}
