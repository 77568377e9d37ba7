/*
 * Holds the settings and result tables of a purchases query bounded by a date range, broken down
 * by one of several groupings and limited to a maximum number of elements. Inicializar, run by the
 * constructor, sets the defaults. TmspPersConsComprasMayores fills the two XML-ignored tables and
 * then post-processes them.
 */
using System;
using System.Data;
using System.Xml.Serialization;

namespace BradeMex
{
    [Serializable]
    public class TmspConsComprasMayores : BrilalinComun.ImspConsulta, ImspConsultaComprasArtProv
    {

        #region Enums...

        public enum TmspDesgloseConsulta
        {
            dsglscnsltArticulo,
            dsglscnsltLineaDeArticulos,
            dsglscnsltGrupoDeLineas,
            dsglscnsltAlmacen,
            dsglscnsltProveedor,
            dsglscnsltTipoDeProveedor
        }

        /// <summary>
        /// TmspPeriodoConsulta declares its members in a different order from
        /// TmspConsComprasPeriodo.TmspPeriodoReporte, so their numeric values do not match name for
        /// name.
        /// </summary>
        public enum TmspPeriodoConsulta
        {
            prdcnsltDia, prdcnsltSemana, prdcnsltMes, prdcnsltAnio, prdcnsltOtro
        }
        #endregion

        #region TmspTipoCompra

        public enum TmspTipoCompra
        {
            tpcmprNeta,
            tpcmprBruta
        }
        #endregion

        #region Properties...

        public TmspTiposComunesCompras.TmspTipoConsultaCompras TipoConsulta { get; set; }
        public TmspTiposComunesCompras.TmspTipoDatosConsulta TipoDatosConsulta { get; set; }
        public Int32 ArticuloId { get; set; }
        public Int32 ProveedorId { get; set; }
        public Guid Id { get; set; }
        public DateTime FechaInicial { get; set; }
        public DateTime FechaFinal { get; set; }
        public TmspPeriodoConsulta TipoFiltroPeriodo { get; set; }
        public Int32 NumMaximoElementos { get; set; }
        public TmspDesgloseConsulta TipoDesglose { get; set; }
        public TmspTipoCompra TipoCompra { get; set; }
        public String NombreConsultaFavorita { get; set; }
        /// <summary>
        /// After the query runs, TmspPersConsComprasMayores reads CANTIDAD_TOTAL from the first row
        /// of TblTotales and COMPRA_CANTIDAD from each TblDesglose row, and writes PERC back into
        /// both tables.
        /// </summary>
        [XmlIgnore]
        public DataTable TblTotales { get; set; }
        [XmlIgnore]
        public DataTable TblDesglose { get; set; }

        #endregion

        #region Constructors and Class Initialization...

        public TmspConsComprasMayores()
        {
            Inicializar();
        }

        public void Inicializar()
        {
            // Both dates start at DateTime.MinValue and stay there until a caller assigns them.
            this.FechaInicial = DateTime.MinValue;
            this.FechaFinal = DateTime.MinValue;
            this.NombreConsultaFavorita = String.Empty;
            this.NumMaximoElementos = 10;
            this.TipoDesglose = TmspDesgloseConsulta.dsglscnsltArticulo;
            this.TipoFiltroPeriodo = TmspPeriodoConsulta.prdcnsltDia;
            this.TipoCompra = TmspTipoCompra.tpcmprNeta;
            this.Id = new Guid();
            this.TipoConsulta = TmspTiposComunesCompras.TmspTipoConsultaCompras.tpcnsltTodos;
            this.TipoDatosConsulta = TmspTiposComunesCompras.TmspTipoDatosConsulta.tpdtscnsltImporte;
        }

        #endregion


    }
}
