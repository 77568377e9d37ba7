/*
 * Declares a strategy running a TmspConsComprasPeriodo query on a TmspSesionBD session, with
 * settable totals and details tables and a read-only registry key.
 */
using System;
using BrilalinComun;
using System.Data;
using static BradeMex.TmspTiposComunesCompras;

namespace BradeMex
{
    public interface ImspStrtgyConsComprasPeriodo
    {
        DataTable TblTotales {get ; set; }
        DataTable TblDetalles { get; set; }
        String LlaveRegistry { get; }
        void EjecutarConsulta(TmspConsComprasPeriodo AConsulta, TmspSesionBD ASesionBD);
    }
}
