/*
 * Declares a strategy exposing a read-only registry key and running a TmspConsComprasMayores query
 * on a TmspSesionBD session.
 */
using System;
using BrilalinComun;
using static BradeMex.TmspTiposComunesCompras;

namespace BradeMex
{
    public interface ImspStrtgyConsComprasMayores
    {
        System.String LlaveRegistry { get; }
        void EjecutarConsulta(TmspConsComprasMayores AConsulta, TmspSesionBD ASesionBD);
    }
}
