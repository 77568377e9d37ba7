/*
 * Exercises the three purchase-report persisters. Each must refuse a query whose type does not fit
 * it, and each must hand back, on a new instance, the last query saved. They belong to the
 * "Empresa" collection, so the fixture's registered session is in place and they do not run in
 * parallel with the purchase tests.
 */
using System;
using Xunit;

namespace BradeMex.Tests
{
    [Collection("Empresa")]
    public class TConsultasTests
    {
        [Fact]
        public void UnaConsultaDeOtroTipoEsRechazada()
        {
            // A year query set to the article type; the year persister is expected to throw
            // ApplicationException for it.
            TmspConsComprasAnio lAnio = new TmspConsComprasAnio
            {
                TipoConsulta = TmspTiposComunesCompras.TmspTipoConsultaCompras.tpcnsltArticulo
            };
            Assert.Throws<ApplicationException>(() => new TmspPersConsComprasAnio().ObtenerDatos(lAnio));

            TmspConsComprasPeriodo lPeriodo = new TmspConsComprasPeriodo();
            // The period and top-purchases queries keep their default type, which the supplier and
            // article strategies are expected to reject.
            Assert.Throws<ApplicationException>(() => new TmspPersConsComprasPeriodo(
                new TmspStrtgyConsComprasPeriodoProveedor()).ObtenerDatos(lPeriodo));

            TmspConsComprasMayores lMayores = new TmspConsComprasMayores();
            Assert.Throws<ApplicationException>(() => new TmspPersConsComprasMayores(
                new TmspStrtgyConsComprasMayoresArticulo()).ObtenerDatos(lMayores));
        }

        [Fact]
        public void LaConsultaGuardadaSeRecuperaConSusValores()
        {
            // Only some fields are set on each query, and the assertions below check just those.
            new TmspPersConsComprasAnio().GuardarConsulta(new TmspConsComprasAnio
            {
                Anio = 2020,
                CompararAnioAnterior = true,
                TipoFiltro = TmspConsComprasAnio.TmspFiltroConsulta.fltrcnsltAlmacen,
                NombreConsultaFavorita = "Compras 2020"
            });
            new TmspPersConsComprasPeriodo().GuardarConsulta(new TmspConsComprasPeriodo
            {
                TipoFiltroPeriodo = TmspConsComprasPeriodo.TmspPeriodoReporte.prdrprtMes,
                DesglosarResultados = true
            });
            new TmspPersConsComprasMayores().GuardarConsulta(new TmspConsComprasMayores
            {
                NumMaximoElementos = 5,
                TipoDesglose = TmspConsComprasMayores.TmspDesgloseConsulta.dsglscnsltProveedor
            });

            // Recovery uses new persister instances, so the saved values must outlive the instance
            // that saved them; the result of RecuperarConsulta is cast back to the concrete query
            // type.
            TmspConsComprasAnio lAnio = (TmspConsComprasAnio)new TmspPersConsComprasAnio().RecuperarConsulta();
            Assert.Equal(2020, lAnio.Anio);
            Assert.True(lAnio.CompararAnioAnterior);
            Assert.Equal(TmspConsComprasAnio.TmspFiltroConsulta.fltrcnsltAlmacen, lAnio.TipoFiltro);
            Assert.Equal("Compras 2020", lAnio.NombreConsultaFavorita);

            TmspConsComprasPeriodo lPeriodo = (TmspConsComprasPeriodo)new TmspPersConsComprasPeriodo().RecuperarConsulta();
            Assert.Equal(TmspConsComprasPeriodo.TmspPeriodoReporte.prdrprtMes, lPeriodo.TipoFiltroPeriodo);
            Assert.True(lPeriodo.DesglosarResultados);

            TmspConsComprasMayores lMayores = (TmspConsComprasMayores)new TmspPersConsComprasMayores().RecuperarConsulta();
            Assert.Equal(5, lMayores.NumMaximoElementos);
            Assert.Equal(TmspConsComprasMayores.TmspDesgloseConsulta.dsglscnsltProveedor, lMayores.TipoDesglose);
        }
    }
}
