/*
 * Plain holder for one current discount policy: id, name, type letter, percent and exclusivity.
 */
namespace BradeMex {
  public class TmspPoliticaVigCM {
    public int Id { get; set; }
    public string Nombre { get; set; }
    public string Tipo { get; set; }
    public decimal PctjeDscto { get; set; }
    public bool Exclusiva { get; set; }
  }
}
