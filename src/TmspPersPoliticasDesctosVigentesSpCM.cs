/*
 * Loads the discount policies in force for one provider, article and date from database
 * table-valued functions, taking those filters from the TmspPoliticasDesctosVigentesSpCM passed to
 * the constructor. ObtenerPoliticasVigentes dispatches on a one-letter type to the volume, article
 * or promotion query. Each query method opens a read transaction on the "Empresa" session, runs a
 * parameterised SELECT, maps the rows into plain objects, closes the reader and commits. Volume
 * policies also have per-quantity tiers, fetched by policy id. The filters are read when each
 * query runs, so the owning object must have them set first.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using BrilalinComun;
using BrilalinInventarios;

namespace BradeMex {
  public class TmspPersPoliticasDesctosVigentesSpCM {
    
    /// <summary>
    /// Looked up once by name from the global instance and shared by every query on this object.
    /// </summary>
    private readonly TmspSesionBD FSesionBD;
    /// <summary>
    /// Kept as a reference, so later changes to its Articulo, Fecha or ProveedorId reach the next
    /// query.
    /// </summary>
    private readonly TmspPoliticasDesctosVigentesSpCM FPoliticasVigentes;

    public
      TmspPersPoliticasDesctosVigentesSpCM(TmspPoliticasDesctosVigentesSpCM
      APoliticas) {
      FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
      FPoliticasVigentes = APoliticas;
    }

    /// <summary>
    /// Only "V", "A" and "P" are handled; any other value, "T" and null included, returns null
    /// rather than an empty list, so callers that want every type must combine the three calls
    /// themselves.
    /// </summary>
    public List<TmspPoliticaVigCM> ObtenerPoliticasVigentes(string ATipo) {
      if (ATipo == "V")
        return ObtenerPoliticasVigentesVol();
      if (ATipo == "A")
        return ObtenerPoliticasVigentesArt();
      if (ATipo == "P")
        return ObtenerPoliticasVigentesPromo();

      return null;
    }

    private List<TmspPoliticaVigCM> ObtenerPoliticasVigentesVol() {
      List<TmspPoliticaVigCM> resultado = new List<TmspPoliticaVigCM>();
      FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.Read);
      FSesionBD.StartTransaction(this);

      StringBuilder sbQuery = new StringBuilder();
      sbQuery.AppendLine(
        "SELECT A.POLITICA_ID, A.NOMBRE_POLITICA, A.DESCUENTO, A.ES_EXCLUSIVO ");
      sbQuery.AppendLine(
        "FROM GET_POLS_DSCTO_VOL_CM(@PROVEEDOR_ID, @ARTICULO_ID, @FECHA_VENTA, 999999999) A ");
      sbQuery.AppendLine("ORDER BY A.NOMBRE_POLITICA");
      FSesionBD.SetQuery(sbQuery.ToString());

      // Articulo.Id dereferences Articulo, so the article must be set before any query method is
      // called.
      FSesionBD.SetQueryParamAsId("PROVEEDOR_ID",
        FPoliticasVigentes.ProveedorId);
      FSesionBD.SetQueryParamAsId("ARTICULO_ID",
        FPoliticasVigentes.Articulo.Id);
      FSesionBD.SetQueryParam("FECHA_VENTA", FPoliticasVigentes.Fecha);

      DbDataReader drPoliticas = FSesionBD.EjecutarQuery();

      while (drPoliticas.Read()) {
        // Tipo is left unset here; each column value goes through ToString and the matching
        // OpcStrTo conversion.
        TmspPoliticaVigCM politica = new TmspPoliticaVigCM {
          Id = TmspOpcion.OpcStrToInt(drPoliticas["POLITICA_ID"].ToString()),
          Nombre = drPoliticas["NOMBRE_POLITICA"].ToString(),
          PctjeDscto = TmspOpcion.OpcStrToDecimal(
            drPoliticas["DESCUENTO"].ToString()),
          Exclusiva = TmspOpcion.OpcStrToBool(
            drPoliticas["ES_EXCLUSIVO"].ToString())
        };
        resultado.Add(politica);
      }
      // The reader is closed before the commit; both happen only after every row has been read.
      drPoliticas.Close();
      FSesionBD.CommitTransaction(this);
      return resultado;
    }

    /// <summary>
    /// Takes only the policy id and the article, not the provider or date; rows are ordered by
    /// UNIDADES ascending, so tiers come back smallest quantity first.
    /// </summary>
    public List<TmspPoliticaVigDetCM> ObtenerPoliticasVigentesVolumenDet(
      int APoliticaId) {
      List<TmspPoliticaVigDetCM> resultado =
        new List<TmspPoliticaVigDetCM>();

      FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.Read);
      FSesionBD.StartTransaction(this);

      StringBuilder sbQuery = new StringBuilder();
      sbQuery.AppendLine("SELECT A.UNIDADES, A.DESCUENTO ");
      sbQuery.AppendLine("FROM GET_DSCTOS_POL_VOL_CM(@POLITICA_ID, @ARTICULO_ID) A ");
      sbQuery.AppendLine("ORDER BY A.UNIDADES ");
      FSesionBD.SetQuery(sbQuery.ToString());

      FSesionBD.SetQueryParamAsId("POLITICA_ID", APoliticaId);
      FSesionBD.SetQueryParamAsId("ARTICULO_ID",
        FPoliticasVigentes.Articulo.Id);

      DbDataReader drDetalle = FSesionBD.EjecutarQuery();

      while (drDetalle.Read()) {
        TmspPoliticaVigDetCM detalle = new TmspPoliticaVigDetCM {
          Unidades = TmspOpcion.OpcStrToDecimal(
            drDetalle["UNIDADES"].ToString()),
          PctjeDscto = TmspOpcion.OpcStrToDecimal(
            drDetalle["DESCUENTO"].ToString())
        };
        resultado.Add(detalle);
      }
      drDetalle.Close();
      FSesionBD.CommitTransaction(this);
      return resultado;
    }

    /// <summary>
    /// Same flow as the volume query, but against the article-and-provider function, with the date
    /// bound as FECHA_COMPRA.
    /// </summary>
    private List<TmspPoliticaVigCM> ObtenerPoliticasVigentesArt() {
      List<TmspPoliticaVigCM> resultado =
        new List<TmspPoliticaVigCM>();
      FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.Read);
      FSesionBD.StartTransaction(this);

      StringBuilder sbQuery = new StringBuilder();
      sbQuery.AppendLine(
        "SELECT A.NOMBRE_POLITICA, A.DESCUENTO, A.ES_EXCLUSIVO ");
      sbQuery.AppendLine(
        "FROM GET_POLS_DSCTO_ARTPRO(@PROVEEDOR_ID, @ARTICULO_ID, @FECHA_COMPRA) A ");
      sbQuery.AppendLine("ORDER BY A.NOMBRE_POLITICA");
      FSesionBD.SetQuery(sbQuery.ToString());

      FSesionBD.SetQueryParamAsId("PROVEEDOR_ID",
        FPoliticasVigentes.ProveedorId);
      FSesionBD.SetQueryParamAsId("ARTICULO_ID",
        FPoliticasVigentes.Articulo.Id);
      FSesionBD.SetQueryParam("FECHA_COMPRA", FPoliticasVigentes.Fecha);

      DbDataReader drPoliticas = FSesionBD.EjecutarQuery();

      while (drPoliticas.Read()) {
        // The SELECT returns no policy id, so Id is fixed at 0 for these entries.
        TmspPoliticaVigCM politica = new TmspPoliticaVigCM {
          Id = 0,
          Nombre = drPoliticas["NOMBRE_POLITICA"].ToString(),
          PctjeDscto = TmspOpcion.OpcStrToDecimal(
            drPoliticas["DESCUENTO"].ToString()),
          Exclusiva = TmspOpcion.OpcStrToBool(
            drPoliticas["ES_EXCLUSIVO"].ToString())
        };
        resultado.Add(politica);
      }
      drPoliticas.Close();
      FSesionBD.CommitTransaction(this);
      return resultado;
    }

    private List<TmspPoliticaVigCM> ObtenerPoliticasVigentesPromo() {
      List<TmspPoliticaVigCM> resultado =
        new List<TmspPoliticaVigCM>();
      FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.Read);
      FSesionBD.StartTransaction(this);

      StringBuilder sbQuery = new StringBuilder();
      sbQuery.AppendLine(
        "SELECT A.NOMBRE_POLITICA, A.DESCUENTO, A.ES_EXCLUSIVO ");
      // No ORDER BY here, so rows keep whatever order the function returns.
      sbQuery.AppendLine(
        "FROM GET_POLS_DSCTO_PROMO_CM(@PROVEEDOR_ID, @ARTICULO_ID, @FECHA_COMPRA) A ");
      FSesionBD.SetQuery(sbQuery.ToString());

      FSesionBD.SetQueryParamAsId("PROVEEDOR_ID",
        FPoliticasVigentes.ProveedorId);
      FSesionBD.SetQueryParamAsId("ARTICULO_ID",
        FPoliticasVigentes.Articulo.Id);
      FSesionBD.SetQueryParam("FECHA_COMPRA", FPoliticasVigentes.Fecha);

      DbDataReader drPoliticas = FSesionBD.EjecutarQuery();

      while (drPoliticas.Read()) {
        TmspPoliticaVigCM politica = new TmspPoliticaVigCM {
          Id = 0,
          Nombre = drPoliticas["NOMBRE_POLITICA"].ToString(),
          PctjeDscto = TmspOpcion.OpcStrToDecimal(
            drPoliticas["DESCUENTO"].ToString()),
          Exclusiva = TmspOpcion.OpcStrToBool(
            drPoliticas["ES_EXCLUSIVO"].ToString())
        };
        resultado.Add(politica);
      }
      drPoliticas.Close();
      FSesionBD.CommitTransaction(this);
      return resultado;
    }
  }
}
