/*
 * Runs a purchases-for-a-period query through a pluggable strategy object, then turns the
 * strategy's tables into totals and percentages on the query object. ObtenerDatos opens a read
 * transaction on the inherited session, lets the strategy run its query, commits, and only then
 * calls ProcesarDataTables. If the strategy throws, the transaction is rolled back and the error
 * rethrown, so no table is touched. The strategy also supplies the registry key, which the
 * constructors copy into the serialized-value persistor that Recuperar and GuardarSerializado use
 * to load and store the query object.
 */
namespace BradeMex
{
  using System.Data;
  using BrilalinComun;


	// TmspPersConsComprasPeriodo
	// --------------------------
	public class TmspPersConsComprasPeriodo : TmspPersConsulta
  {
    /// <summary>
    /// Set only in a constructor; the query execution, the detail and totals tables and the
    /// registry key all come from this object.
    /// </summary>
    readonly ImspStrtgyConsComprasPeriodo FStrategyPersistor;
		
		public
    TmspPersConsComprasPeriodo()
      : base() {
      FStrategyPersistor = new TmspStrtgyConsComprasPeriodoTodas();
      // This has to follow the strategy assignment, because it reads the key from the field just
      // set.
      FPersValorSerializado.LlaveRegistry = FStrategyPersistor.LlaveRegistry;
    }

		public
    TmspPersConsComprasPeriodo(ImspStrtgyConsComprasPeriodo
      AStrtgyConsComprasPeriodo)
      : base() {
      // A null argument makes the next line throw when it reads LlaveRegistry.
      FStrategyPersistor = AStrtgyConsComprasPeriodo;
      FPersValorSerializado.LlaveRegistry = FStrategyPersistor.LlaveRegistry;
    }
		
		// Manejo del Valor Serializado
		// ------------------------------------------------------
		
		protected
    override ImspConsulta Recuperar()
		{
      return FPersValorSerializado.Recuperar<TmspConsComprasPeriodo>();
		}


		protected
    override void GuardarSerializado(ImspConsulta AConsulta)
		{
      // The as cast gives null for any other ImspConsulta type, and that null is what Guardar
      // receives.
      TmspConsComprasPeriodo consulta =
        AConsulta as TmspConsComprasPeriodo;
      FPersValorSerializado.Guardar<TmspConsComprasPeriodo>(consulta);
    }
		
		public override void ObtenerDatos(ImspConsulta AConsComprasPeriodo)
		{  
      TmspConsComprasPeriodo consulta =
        AConsComprasPeriodo as TmspConsComprasPeriodo;
      try {
        this.FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.Read);
        this.FSesionBD.StartTransaction(this);
        FStrategyPersistor.EjecutarConsulta(consulta, this.FSesionBD);
        this.FSesionBD.CommitTransaction(this); // Siempre confirmo la operación
      }
      catch (TmspException e) {
        // Only TmspException is caught; the error text is written with the action word and the
        // bare throw keeps the original stack trace.
        this.FSesionBD.RollbackTransaction(this);
        this.RedactarError(e, "generar");
        throw;
      }

      // This runs after the commit because it only reshapes tables the strategy already holds in
      // memory.
      ProcesarDataTables(FStrategyPersistor, consulta);
		}

    /// <summary>
    /// Works in two modes: with DesglosarResultados it builds a fresh one-row totals table from the
    /// detail rows and writes PERC into each detail row; without it, it reuses the first row of the
    /// strategy's own totals table. In both modes the totals table handed to the query becomes null
    /// when both sums are zero.
    /// </summary>
    void ProcesarDataTables(ImspStrtgyConsComprasPeriodo AStrgyComprasPeriodo,
      TmspConsComprasPeriodo AConsComprasPeriodo) {
      if (AConsComprasPeriodo.DesglosarResultados) {
        DataTable tblTotales = new DataTable();
        DataColumn dtColumn = new DataColumn("COMPRA_CANTIDAD_ACTUAL",
          typeof(decimal));
        tblTotales.Columns.Add(dtColumn);
        dtColumn = new DataColumn("COMPRA_CANTIDAD_ANTERIOR",
          typeof(decimal));
        tblTotales.Columns.Add(dtColumn);
        dtColumn = new DataColumn("PERC", typeof(decimal));
        tblTotales.Columns.Add(dtColumn);

        decimal totalActual = 0;
        decimal totalAnterior = 0;
        // Every detail row must have both quantity columns and a PERC column; values are read
        // through ToString and OpcStrToDecimal, and PERC is overwritten.
        foreach (DataRow drDetalle in AStrgyComprasPeriodo.TblDetalles.Rows) {
          totalActual +=
            TmspOpcion.OpcStrToDecimal(drDetalle["COMPRA_CANTIDAD_ACTUAL"].
            ToString());

          totalAnterior +=
            TmspOpcion.OpcStrToDecimal(drDetalle["COMPRA_CANTIDAD_ANTERIOR"].
            ToString());

          drDetalle["PERC"] = TmspNumFuncs.GetPorcentaje(
            TmspOpcion.OpcStrToDecimal(drDetalle["COMPRA_CANTIDAD_ACTUAL"].
              ToString()), TmspOpcion.OpcStrToDecimal(
            drDetalle["COMPRA_CANTIDAD_ANTERIOR"].
              ToString()));
        }
        // Example: detail sums of 150 and 100 give one row holding 150, 100 and GetPorcentaje(150,
        // 100); if both sums are 0, no row is added and the next check swaps the table for null.
        if (totalActual != decimal.Zero || totalAnterior != decimal.Zero) {
          tblTotales.Rows.Add(tblTotales.NewRow());
          tblTotales.Rows[0]["COMPRA_CANTIDAD_ACTUAL"] = totalActual;
          tblTotales.Rows[0]["COMPRA_CANTIDAD_ANTERIOR"] = totalAnterior;
          tblTotales.Rows[0]["PERC"] =
            TmspNumFuncs.GetPorcentaje(totalActual, totalAnterior);
        }
        if (totalActual == decimal.Zero && totalAnterior == decimal.Zero)
          tblTotales = null;
        AConsComprasPeriodo.TblTotales = tblTotales;
        AConsComprasPeriodo.TblDesglose = AStrgyComprasPeriodo.TblDetalles;
      }
      else {
        // A null or empty totals table is passed through unchanged; with rows present, only the
        // first row is read and given a PERC.
        if (AStrgyComprasPeriodo.TblTotales != null &&
          AStrgyComprasPeriodo.TblTotales.Rows.Count > 0) {
          DataRow drTotales = AStrgyComprasPeriodo.TblTotales.Rows[0];
          decimal totalActual = TmspOpcion.OpcStrToDecimal(
            drTotales["COMPRA_CANTIDAD_ACTUAL"].ToString());
          decimal totalAnterior = TmspOpcion.OpcStrToDecimal(
            drTotales["COMPRA_CANTIDAD_ANTERIOR"].ToString());
          drTotales["PERC"] = TmspNumFuncs.GetPorcentaje(totalActual,
            totalAnterior);
          // Clearing the strategy's table means the assignment below hands null to the query
          // object as well.
          if (totalActual == decimal.Zero && totalAnterior == decimal.Zero)
            AStrgyComprasPeriodo.TblTotales = null;
        }
        AConsComprasPeriodo.TblTotales = AStrgyComprasPeriodo.TblTotales;
      }
    }

    /// <summary>
    /// Gives an empty string when no strategy is set.
    /// </summary>
    public override string GetLlaveRegistry() {
      return FStrategyPersistor != null
        ? FStrategyPersistor.LlaveRegistry : string.Empty;
    }

    /// <summary>
    /// Every instance uses the same value name under its strategy's registry key.
    /// </summary>
    protected override string GetNombreValorRegistry() {
      return "default";
    }

  } // CLASS TmspPersConsComprasPeriodo
}
