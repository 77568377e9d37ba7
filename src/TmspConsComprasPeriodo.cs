/*
 * Holds the settings and result tables of a purchases-by-period query. The settings are a date
 * range, a period kind, an optional previous-year comparison and an optional breakdown by line
 * group, article line, supplier type or warehouse. The constructor runs Inicializar to set
 * defaults, and XmlSerializer skips both DataTable properties.
 */
using System;
using System.Data;
using System.Xml.Serialization;

namespace BradeMex
{
    [Serializable]
    public class TmspConsComprasPeriodo: BrilalinComun.ImspConsulta, ImspConsultaComprasArtProv
    {
        /// <summary>
        /// Members run Dia, Otro, Mes, Anio, Semana, so their numeric values (0 to 4 in that order)
        /// differ from those of TmspConsComprasMayores.TmspPeriodoConsulta, and casting between the
        /// two enums does not match names.
        /// </summary>
        public enum TmspPeriodoReporte
        {
            prdrprtDia,
            prdrprtOtro,
            prdrprtMes,
            prdrprtAnio,
            prdrprtSemana
        }

        public enum TmspDesgloseReporte
        {
            dsglsrprtGrupoDeLineas,
            dsglsrprtLineaDeArticulos,
            dsglsrprtTipoDeProveedor,
            dsglsrprtAlmacen
        }

        #region TmspTipoCompra

        public enum TmspTipoCompra
        {
            tpcmprNeta,
            tpcmprBruta
        }
        #endregion

        #region Properties...

        public Guid Id { get; set; }
        public Int32 ProveedorId { get; set; }
        public Int32 ArticuloId { get; set; }
        public TmspTiposComunesCompras.TmspTipoConsultaCompras TipoConsulta { get; set; }
        public TmspTiposComunesCompras.TmspTipoDatosConsulta TipoDatosConsulta { get; set; }
        public DateTime FechaInicial { get; set; }
        public DateTime FechaFinal { get; set; }
        public TmspPeriodoReporte TipoFiltroPeriodo { get; set; }
        public Boolean CompararAnioAnterior { get; set; }
        public Boolean DesglosarResultados { get; set; }
        public TmspDesgloseReporte TipoDesglose { get; set; }
        public TmspTipoCompra TipoCompra { get; set; }
        public String NombreConsultaFavorita { get; set; }
        public Boolean IncluirDatosPdV { get; set; }
        [XmlIgnore]
        public DataTable TblTotales { get; set; }
        [XmlIgnore]
        public DataTable TblDesglose { get; set; }


        #endregion

        #region Constructors and Class Initialization...

        public TmspConsComprasPeriodo()
        {
            Inicializar();
        }

        public void Inicializar()
        {
            this.FechaInicial = DateTime.MinValue;
            this.FechaFinal = DateTime.MinValue;
            this.TipoFiltroPeriodo = TmspPeriodoReporte.prdrprtDia;
            // TipoCompra defaults to tpcmprBruta here, whereas TmspConsComprasAnio and
            // TmspConsComprasMayores default to tpcmprNeta.
            this.TipoCompra = TmspTipoCompra.tpcmprBruta;
            // The breakdown kind starts at article lines, although DesglosarResultados starts
            // false.
            this.TipoDesglose = TmspDesgloseReporte.dsglsrprtLineaDeArticulos;
            this.CompararAnioAnterior = false;
            this.DesglosarResultados = false;
            this.NombreConsultaFavorita = String.Empty;
            // IncluirDatosPdV is the only flag that starts true; the comparison and breakdown
            // flags start false.
            this.IncluirDatosPdV = true;
            this.Id = new Guid();
            this.TipoConsulta = TmspTiposComunesCompras.TmspTipoConsultaCompras.tpcnsltTodos;
            this.TipoDatosConsulta = TmspTiposComunesCompras.TmspTipoDatosConsulta.tpdtscnsltImporte;
        }

        #endregion

    }
}
