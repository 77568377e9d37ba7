/*
 * Holds the settings and result tables of a purchases-by-year query for an article or supplier,
 * with an option to compare against the previous year. The constructor resets every setting
 * through Inicializar. XmlSerializer skips the two result tables, so a serialized copy carries the
 * settings but not the data. TmspPersConsComprasAnio fills the tables and reads
 * FechaFinalPeriodoActual to decide which months to keep.
 */
using System;
using System.Data;
using System.Xml.Serialization;

namespace BradeMex
{
    [Serializable]
    public class TmspConsComprasAnio : BrilalinComun.ImspConsulta, ImspConsultaComprasArtProv
    {
        #region TmspFiltroConsulta enum...

        public enum TmspFiltroConsulta
        {
            fltrcnsltGrupoDeLineas,
            fltrcnsltLineaDeArticulos,
            fltrcnsltTipoDeProveedor,
            fltrcnsltAlmacen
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

        public Int32 ProveedorId { get; set; }
        public Int32 ArticuloId { get; set; }
        public Int32 Anio { get; set; }

        /// <summary>
        /// Each read queries the server clock. In the server's current year it returns the server
        /// date-time itself; for any other year it returns 31 December of Anio at midnight, so a
        /// past year always reaches month 12.
        /// </summary>
        public DateTime FechaFinalPeriodoActual
        {
            get
            {
                DateTime ldtResult;
                DateTime ldtFechaServer = BrilalinComun.TmspInfoServerBd.GetFechaHoraServer();

                if (this.Anio == ldtFechaServer.Year)
                    ldtResult = ldtFechaServer;
                else
                    ldtResult = new DateTime(this.Anio, 12, 31);

                return ldtResult;
            }
        }

        public TmspTiposComunesCompras.TmspTipoConsultaCompras TipoConsulta { get; set; }
        public TmspTiposComunesCompras.TmspTipoDatosConsulta TipoDatosConsulta { get; set; }
        public Guid Id { get; set; }
        public Boolean FiltrarConsulta { get; set; }
        public String NombreFiltro { get; set; }
        public Int32 IdFiltro { get; set; }
        public Boolean CompararAnioAnterior { get; set; }
        public TmspFiltroConsulta TipoFiltro { get; set; }
        public TmspTipoCompra TipoCompra { get; set; }
        public String NombreConsultaFavorita { get; set; }
        /// <summary>
        /// XmlSerializer skips both tables, so only the settings above survive XML serialization.
        /// </summary>
        [XmlIgnore]
        public DataTable TblTotales { get; set; }
        [XmlIgnore]
        public DataTable TblDesglose { get; set; }

        #endregion

        #region Constructors and Class Initialization...

        public TmspConsComprasAnio()
        {
            this.Inicializar();
        }

        public void Inicializar()
        {
            this.CompararAnioAnterior = false;
            this.TipoCompra = TmspTipoCompra.tpcmprNeta;
            this.NombreConsultaFavorita = String.Empty;
            this.FiltrarConsulta = false;
            this.NombreFiltro = String.Empty;
            this.IdFiltro = 0;
            this.TipoFiltro = TmspFiltroConsulta.fltrcnsltGrupoDeLineas;
            this.Id = new Guid();
            this.TipoConsulta = TmspTiposComunesCompras.TmspTipoConsultaCompras.tpcnsltTodos;
            this.TipoDatosConsulta = TmspTiposComunesCompras.TmspTipoDatosConsulta.tpdtscnsltImporte;
            // Anio defaults to the server's year, which makes FechaFinalPeriodoActual start as the
            // server's present date-time.
            this.Anio = BrilalinComun.TmspInfoServerBd.GetFechaHoraServer().Year;
        }

        #endregion
    }
}
