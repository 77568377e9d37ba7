/*
 * Holds a purchases query's parameters: query kind, supplier id, article id and the kind of data
 * requested.
 */
using BradeMex;
using static BradeMex.TmspTiposComunesCompras;

namespace BradeMex
{
    public interface ImspConsultaComprasArtProv
    {
        TmspTipoConsultaCompras TipoConsulta { get; set; }
        int ProveedorId { get; set; }
        int ArticuloId { get; set; }
        TmspTipoDatosConsulta TipoDatosConsulta { get; set; }
    }
}
