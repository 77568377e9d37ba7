/*
 * Abstract base that exposes current discount policies as properties: PoliticasVigentes asks the
 * subclass for type "T" and PoliticasVigentesVol for "V". Each property read triggers a new fetch
 * rather than returning a stored list. Articulo, Fecha and ProveedorId are the filters a subclass
 * reads when it queries.
 */
using System;
using System.Collections.Generic;
using BrilalinInventarios;

namespace BradeMex {
  public abstract class TmspPolsDesctosVigentesCM : ImspPolsDesctosVigentesCM {
    public abstract List<TmspPoliticaVigDetCM> ObtenerDetallePoliticaVolumen(int
      APoliticaId);

    protected abstract List<TmspPoliticaVigCM> ObtenerPoliticasVigentes(string ATipo);

    public List<TmspPoliticaVigCM> PoliticasVigentes {
      get { return ObtenerPoliticasVigentes("T"); }
    }

    public List<TmspPoliticaVigCM> PoliticasVigentesVol {
      get { return ObtenerPoliticasVigentes("V"); }
    }

    public TmspBoArticulo Articulo { get; set; }

    public DateTime Fecha { get; set; }

    public int ProveedorId { get; set; }
  }
}
