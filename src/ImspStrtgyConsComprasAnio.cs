/*
 * Declares a query strategy that runs a TmspConsComprasAnio request on a TmspSesionBD session,
 * with four settable detail tables for current and previous semesters and a read-only registry
 * key.
 */
using System;
using BrilalinComun;
using System.Data;
using static BradeMex.TmspTiposComunesCompras;

namespace BradeMex
{
    public interface ImspStrtgyConsComprasAnio
    {
        DataTable TblDetalleActualSemestre1 {get; set;}
        DataTable TblDetalleActualSemestre2 { get; set; }
        DataTable TblDetalleAnteriorSemestre1 { get; set; }
        DataTable TblDetalleAnteriorSemestre2 { get; set; }

        String LlaveRegistry { get; }
        void EjecutarConsulta(TmspConsComprasAnio AConsulta,TmspSesionBD ASesionBD);
    }
}
