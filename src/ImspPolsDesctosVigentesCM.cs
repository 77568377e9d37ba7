/*
 * Declares settable article, date and supplier inputs alongside two read-only policy lists, plus a
 * lookup of volume-policy detail rows by policy id.
 */
using System;
using System.Collections.Generic;
using BradeMex;
using BrilalinInventarios;

namespace BradeMex
{
    public interface ImspPolsDesctosVigentesCM
    {
        List<TmspPoliticaVigCM> PoliticasVigentes { get; }
        List<TmspPoliticaVigCM> PoliticasVigentesVol { get; }
        TmspBoArticulo Articulo { get; set; }
        DateTime Fecha { get; set; }
        int ProveedorId { get; set; }
        List<TmspPoliticaVigDetCM> ObtenerDetallePoliticaVolumen(int APoliticaId);
    }
}
