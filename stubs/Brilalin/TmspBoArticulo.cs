// Working replacement of the maker's framework (BrilalinInventarios), which cannot be had: only
// the members that BradeMex calls.
using System;

namespace BrilalinInventarios
{
    /// <summary>
    /// An article of the inventory, known to the purchasing module by its id.
    /// </summary>
    public class TmspBoArticulo
    {
        public Int32 Id { get; set; }
    }
}
