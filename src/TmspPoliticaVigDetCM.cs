/*
 * Holds one quantity tier of a volume policy and its discount percent.
 */
namespace BradeMex {
  public class TmspPoliticaVigDetCM {
    public decimal PctjeDscto { get; set; }
    public decimal Unidades { get; set; }
  }
}
