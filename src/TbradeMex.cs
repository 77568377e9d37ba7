/*
 * Lets callers look up an article's recent purchases through TmspPersCompras, and tells whether
 * the article has any purchase on record by asking for a history with no date limit.
 */
using System.Data;

using BrilalinComun;
using BrilalinInventarios;

namespace BradeMex
{
    public class TbradeMex
    {
        private readonly TmspPersCompras FPersistor;

        public TbradeMex()
        {
            FPersistor = new TmspPersCompras();
        }

        public DataTable GetUltimasCompras(TmspBoArticulo AArt, int ANumMeses)
        {
            return FPersistor.GetUltimasCompras(AArt, ANumMeses);
        }

        public bool ExistenComprasDelArticulo(TmspBoArticulo AArt)
        {
            // Zero months skips the purchase-date filter, so every recorded purchase counts.
            DataTable Tbl = FPersistor.GetUltimasCompras(AArt, 0);

            if (Tbl == null)
                return false;
            else
                if (Tbl.Rows.Count > 0)
                    return true;
                else
                    return false;
        }
    }
}
