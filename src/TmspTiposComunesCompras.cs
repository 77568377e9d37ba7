/*
 * Shared enums for purchase queries: the query kind each strategy accepts, and whether amounts or
 * units are summed.
 */
using BrilalinComun;
using BrilalinInventarios;

namespace BradeMex
{
    public class TmspTiposComunesCompras
    {
        #region Declaraciones

        public enum TmspTipoConsultaCompras
        {
            tpcnsltProveedor    = 0,
            tpcnsltArticulo     = 1,
            tpcnsltTodos        = 2
        }

        public enum TmspTipoDatosConsulta
        {
            tpdtscnsltImporte = 0,
            tpdtscnsltUnidades = 1
        }

        #endregion
    }
}
