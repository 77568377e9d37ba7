/*
 * Concrete source of current discount policies that merges the volume, article and promotion lists
 * fetched by its own persistor. Type "T" gathers all three in that order, and each other known
 * letter gathers one. Entries whose percent is zero or negative are dropped, and each kept entry
 * is copied with its type letter filled in.
 */
using System.Collections.Generic;
using BrilalinComun;
using BrilalinInventarios;

namespace BradeMex {
  public class TmspPoliticasDesctosVigentesSpCM : TmspPolsDesctosVigentesCM {

    readonly TmspPersPoliticasDesctosVigentesSpCM FPersistorPoliticas;

    public
      TmspPoliticasDesctosVigentesSpCM()
      : base() {
      // Passing this lets the persistor read the article, date and provider from this object every
      // time it queries.
      FPersistorPoliticas = new TmspPersPoliticasDesctosVigentesSpCM(this);
    }
   
    public override List<TmspPoliticaVigDetCM> ObtenerDetallePoliticaVolumen(int
      APoliticaId) {
      return FPersistorPoliticas.ObtenerPoliticasVigentesVolumenDet(APoliticaId);
    }

    protected override List<TmspPoliticaVigCM> ObtenerPoliticasVigentes(string ATipo) {
      // An unknown type skips all three blocks and returns an empty list, not null.
      List<TmspPoliticaVigCM> politicas = new List<TmspPoliticaVigCM>();
      List<TmspPoliticaVigCM> politicasTipo;

      if (ATipo == "T" || ATipo == "V") {
        politicasTipo = FPersistorPoliticas.ObtenerPoliticasVigentes("V");
        AgregarListaPoliticas(politicasTipo, ref politicas, "V");
      }
      if (ATipo == "T" || ATipo == "A") {
        politicasTipo = FPersistorPoliticas.ObtenerPoliticasVigentes("A");
        AgregarListaPoliticas(politicasTipo, ref politicas, "A");
      }
      if (ATipo == "T" || ATipo == "P") {
        politicasTipo = FPersistorPoliticas.ObtenerPoliticasVigentes("P");
        AgregarListaPoliticas(politicasTipo, ref politicas, "P");
      }
      return politicas;
    }

    /// <summary>
    /// Builds new objects instead of changing the fetched ones. Example: percents 0 and 5 from the
    /// volume list add one entry with Tipo "V" and percent 5.
    /// </summary>
    private void AgregarListaPoliticas(
      IEnumerable<TmspPoliticaVigCM> APoliticasTipo, 
      ref List<TmspPoliticaVigCM> AListaPoliticas, string ATipo) {
      foreach (TmspPoliticaVigCM politicaVigente in APoliticasTipo) {
        if (politicaVigente.PctjeDscto > decimal.Zero) {
          TmspPoliticaVigCM politica = new TmspPoliticaVigCM {
            Id = politicaVigente.Id,
            Nombre = politicaVigente.Nombre,
            Tipo = ATipo,
            PctjeDscto = politicaVigente.PctjeDscto,
            Exclusiva = politicaVigente.Exclusiva
          };
          AListaPoliticas.Add(politica);
        }
      }
    }
  }
}
