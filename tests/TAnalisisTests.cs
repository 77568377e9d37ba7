/*
 * Integration tests of the purchase analyses against a live Firebird database. Each test rebuilds
 * a fixed set of suppliers, lines, articles, warehouses and purchases, then runs the year, period
 * or top-purchases persistor, either plain or with a supplier or article strategy. It checks row
 * counts, amounts and percentages in TblDesglose and TblTotales. Dates follow the server's date,
 * so the fixed purchases fall in the last full year and one more falls today. Together the figures
 * show that the year and top-purchases queries sum net amounts, while the period query sums gross
 * ones.
 */
using System;
using System.Data;
using BrilalinComun;
using Xunit;
using static BradeMex.TmspTiposComunesCompras;

namespace BradeMex.Tests
{
    /// <summary>
    /// Purchases of last year (Y) and the year before, one of today. Net amounts, gross in
    /// brackets: Y-03-10 supplier 1 (type 1), Matriz: 10 boxes of 12 Arroz at 10, 10% off, 90 (100);
    /// Y-03-20 supplier 2 (type 2), Sucursal: 5 Arroz at 20, 100, and 2 Jabon at 50, 100;
    /// Y-09-15 supplier 1, Matriz: 3 Frijol at 25, 75; (Y-1)-03-10 supplier 3 (type 1): 8 Arroz at
    /// 10, 80. Arroz and Frijol are of the line Granos, Jabon of Limpieza.
    /// </summary>
    [Collection("Empresa")]
    public class TAnalisisTests
    {
        /// <summary>
        /// The server's date without its time; the current-year query ends in this month.
        /// </summary>
        private readonly DateTime FHoy;
        /// <summary>
        /// Last year, so every fixed purchase except today's lies in a complete past year, and
        /// FAnio - 1 holds the only comparison purchase.
        /// </summary>
        private readonly Int32 FAnio;

        /// <summary>
        /// xUnit builds a new instance for each test, so the database is cleared and refilled
        /// before every test. Purchases a test adds on its own therefore do not reach the next
        /// test.
        /// </summary>
        public TAnalisisTests()
        {
            FHoy = TmspInfoServerBd.GetFechaHoraServer().Date;
            FAnio = FHoy.Year - 1;
            TFixtureEmpresa.Limpiar();
            TFixtureEmpresa.Ejecutar("INSERT INTO TIPOS_PROV VALUES (@p0, @p1)", 1, "Mayorista");
            TFixtureEmpresa.Ejecutar("INSERT INTO TIPOS_PROV VALUES (@p0, @p1)", 2, "Minorista");
            TFixtureEmpresa.Ejecutar("INSERT INTO PROVEEDORES VALUES (@p0, @p1, NULL, @p2)", 1, "Abarrotes Norte", 1);
            TFixtureEmpresa.Ejecutar("INSERT INTO PROVEEDORES VALUES (@p0, @p1, NULL, @p2)", 2, "Bodega Sur", 2);
            TFixtureEmpresa.Ejecutar("INSERT INTO PROVEEDORES VALUES (@p0, @p1, NULL, @p2)", 3, "Casa Centro", 1);
            TFixtureEmpresa.Ejecutar("INSERT INTO GRUPOS_LINEAS VALUES (@p0, @p1)", 1000, "Alimentos");
            TFixtureEmpresa.Ejecutar("INSERT INTO LINEAS_ARTICULOS VALUES (@p0, @p1, @p2)", 100, "Granos", 1000);
            TFixtureEmpresa.Ejecutar("INSERT INTO LINEAS_ARTICULOS VALUES (@p0, @p1, @p2)", 101, "Limpieza", 1000);
            TFixtureEmpresa.Ejecutar("INSERT INTO ARTICULOS VALUES (@p0, @p1, @p2, @p3)", 10, "Arroz", "KG", 100);
            TFixtureEmpresa.Ejecutar("INSERT INTO ARTICULOS VALUES (@p0, @p1, @p2, @p3)", 11, "Frijol", "KG", 100);
            TFixtureEmpresa.Ejecutar("INSERT INTO ARTICULOS VALUES (@p0, @p1, @p2, @p3)", 12, "Jabon", "PZA", 101);
            TFixtureEmpresa.Ejecutar("INSERT INTO ALMACENES VALUES (@p0, @p1)", 1, "Matriz");
            TFixtureEmpresa.Ejecutar("INSERT INTO ALMACENES VALUES (@p0, @p1)", 2, "Sucursal");
            // The arguments follow the class summary. This one is 10 CAJA of content 12 at price
            // 10 with 10 percent off: 100 gross, 90 net and 120 units of Arroz.
            TFixtureEmpresa.Compra(1, 1, 1, 1, new DateTime(FAnio, 3, 10), 10, 10, "CAJA", 12, 10, 10);
            TFixtureEmpresa.Compra(2, 2, 2, 2, new DateTime(FAnio, 3, 20), 10, 5, "PZA", 1, 20, 0);
            TFixtureEmpresa.Compra(3, 2, 2, 2, new DateTime(FAnio, 3, 20), 12, 2, "PZA", 1, 50, 0);
            TFixtureEmpresa.Compra(4, 3, 1, 1, new DateTime(FAnio, 9, 15), 11, 3, "PZA", 1, 25, 0);
            TFixtureEmpresa.Compra(5, 4, 3, 1, new DateTime(FAnio - 1, 3, 10), 10, 8, "PZA", 1, 10, 0);
            // The only purchase in the current year, 1 Arroz at 10. Of the tests shown, only the
            // year-to-date test finds it.
            TFixtureEmpresa.Compra(6, 5, 1, 1, FHoy, 10, 1, "PZA", 1, 10, 0);
        }

        /// <summary>
        /// Rounds to two decimals so that computed percentages such as 27.397 compare as 27.40. A
        /// DBNull cell would make Convert.ToDecimal throw.
        /// </summary>
        private static Decimal Valor(DataTable ATabla, Int32 AFila, String AColumna)
        {
            return Math.Round(Convert.ToDecimal(ATabla.Rows[AFila][AColumna]), 2);
        }

        /// <summary>
        /// A custom period covering one whole month of FAnio. For AMes 3 that is 1 March to 31
        /// March, because the first of April minus one day is the 31st.
        /// </summary>
        private TmspConsComprasPeriodo Periodo(Int32 AMes, TmspTipoConsultaCompras ATipo)
        {
            return new TmspConsComprasPeriodo
            {
                TipoConsulta = ATipo,
                TipoFiltroPeriodo = TmspConsComprasPeriodo.TmspPeriodoReporte.prdrprtOtro,
                FechaInicial = new DateTime(FAnio, AMes, 1),
                FechaFinal = new DateTime(FAnio, AMes, 1).AddMonths(1).AddDays(-1)
            };
        }

        /// <summary>
        /// A custom period covering all of FAnio, from 1 January to 31 December.
        /// </summary>
        private TmspConsComprasMayores Mayores(TmspTipoConsultaCompras ATipo)
        {
            return new TmspConsComprasMayores
            {
                TipoConsulta = ATipo,
                TipoFiltroPeriodo = TmspConsComprasMayores.TmspPeriodoConsulta.prdcnsltOtro,
                FechaInicial = new DateTime(FAnio, 1, 1),
                FechaFinal = new DateTime(FAnio, 12, 31)
            };
        }

        [Fact]
        public void AnioDeTodosLosProveedoresContraElAnterior()
        {
            // Row 2 is March: 90 + 100 + 100 = 290 net, against 80 the year before, so PERC is
            // (290 - 80) * 100 / 80 = 262.5. Row 8 is September with 75 and nothing the year
            // before, which gives PERC 0. Totals: 290 + 75 = 365, and (365 - 80) * 100 / 80 =
            // 356.25.
            TmspConsComprasAnio lConsulta = new TmspConsComprasAnio { Anio = FAnio, CompararAnioAnterior = true };

            new TmspPersConsComprasAnio().ObtenerDatos(lConsulta);

            Assert.Equal(12, lConsulta.TblDesglose.Rows.Count);
            Assert.Equal(290m, Valor(lConsulta.TblDesglose, 2, "COMPRA_CANTIDAD_ACTUAL"));
            Assert.Equal(80m, Valor(lConsulta.TblDesglose, 2, "COMPRA_CANTIDAD_ANTERIOR"));
            Assert.Equal(262.5m, Valor(lConsulta.TblDesglose, 2, "PERC"));
            Assert.Equal(75m, Valor(lConsulta.TblDesglose, 8, "COMPRA_CANTIDAD_ACTUAL"));
            Assert.Equal(0m, Valor(lConsulta.TblDesglose, 8, "PERC"));
            Assert.Equal(365m, Valor(lConsulta.TblTotales, 0, "COMPRA_CANTIDAD_ACTUAL"));
            Assert.Equal(80m, Valor(lConsulta.TblTotales, 0, "COMPRA_CANTIDAD_ANTERIOR"));
            Assert.Equal(356.25m, Valor(lConsulta.TblTotales, 0, "PERC"));
        }

        [Fact]
        public void AnioDeUnProveedor()
        {
            TmspConsComprasAnio lConsulta = new TmspConsComprasAnio
            {
                Anio = FAnio,
                TipoConsulta = TmspTipoConsultaCompras.tpcnsltProveedor,
                ProveedorId = 1
            };

            // Supplier 1 alone: 90 in March, 75 in September, 165 in all.
            new TmspPersConsComprasAnio(new TmspStrtgyConsComprasAnioProveedor()).ObtenerDatos(lConsulta);

            Assert.Equal(90m, Valor(lConsulta.TblDesglose, 2, "COMPRA_CANTIDAD_ACTUAL"));
            Assert.Equal(75m, Valor(lConsulta.TblDesglose, 8, "COMPRA_CANTIDAD_ACTUAL"));
            Assert.Equal(165m, Valor(lConsulta.TblTotales, 0, "COMPRA_CANTIDAD_ACTUAL"));
        }

        [Fact]
        public void AnioDeUnArticulo()
        {
            TmspConsComprasAnio lConsulta = new TmspConsComprasAnio
            {
                Anio = FAnio,
                TipoConsulta = TmspTipoConsultaCompras.tpcnsltArticulo,
                ArticuloId = 10,
                CompararAnioAnterior = true
            };

            // Arroz alone: 90 from supplier 1 plus 100 from supplier 2 in March. The comparison
            // year holds supplier 3's 80.
            new TmspPersConsComprasAnio(new TmspStrtgyConsComprasAnioArticulo()).ObtenerDatos(lConsulta);

            Assert.Equal(190m, Valor(lConsulta.TblDesglose, 2, "COMPRA_CANTIDAD_ACTUAL"));
            Assert.Equal(80m, Valor(lConsulta.TblDesglose, 2, "COMPRA_CANTIDAD_ANTERIOR"));
            Assert.Equal(190m, Valor(lConsulta.TblTotales, 0, "COMPRA_CANTIDAD_ACTUAL"));
        }

        [Fact]
        public void PeriodoDeTodosLosProveedoresEnTotalYPorTipoDeProveedor()
        {
            // March sums to 300, the gross 100 + 100 + 100 and not the net 290. That gives PERC
            // (300 - 80) * 100 / 80 = 275.
            TmspConsComprasPeriodo lConsulta = Periodo(3, TmspTipoConsultaCompras.tpcnsltTodos);
            lConsulta.CompararAnioAnterior = true;

            new TmspPersConsComprasPeriodo().ObtenerDatos(lConsulta);

            Assert.Equal(300m, Valor(lConsulta.TblTotales, 0, "COMPRA_CANTIDAD_ACTUAL"));
            Assert.Equal(80m, Valor(lConsulta.TblTotales, 0, "COMPRA_CANTIDAD_ANTERIOR"));
            Assert.Equal(275m, Valor(lConsulta.TblTotales, 0, "PERC"));

            lConsulta.DesglosarResultados = true;
            lConsulta.TipoDesglose = TmspConsComprasPeriodo.TmspDesgloseReporte.dsglsrprtTipoDeProveedor;
            // The same query object is run again with a breakdown. Mayorista gets supplier 1's 100
            // against supplier 3's 80, so PERC is 25. Minorista gets supplier 2's 200. The total
            // stays 300.
            new TmspPersConsComprasPeriodo().ObtenerDatos(lConsulta);

            Assert.Equal(2, lConsulta.TblDesglose.Rows.Count);
            Assert.Equal("Mayorista", lConsulta.TblDesglose.Rows[0]["NOMBRE"]);
            Assert.Equal(100m, Valor(lConsulta.TblDesglose, 0, "COMPRA_CANTIDAD_ACTUAL"));
            Assert.Equal(80m, Valor(lConsulta.TblDesglose, 0, "COMPRA_CANTIDAD_ANTERIOR"));
            Assert.Equal(25m, Valor(lConsulta.TblDesglose, 0, "PERC"));
            Assert.Equal("Minorista", lConsulta.TblDesglose.Rows[1]["NOMBRE"]);
            Assert.Equal(200m, Valor(lConsulta.TblDesglose, 1, "COMPRA_CANTIDAD_ACTUAL"));
            Assert.Equal(300m, Valor(lConsulta.TblTotales, 0, "COMPRA_CANTIDAD_ACTUAL"));
        }

        [Fact]
        public void PeriodoDeUnProveedorPorLinea()
        {
            TmspConsComprasPeriodo lConsulta = Periodo(3, TmspTipoConsultaCompras.tpcnsltProveedor);
            lConsulta.ProveedorId = 2;
            lConsulta.DesglosarResultados = true;
            lConsulta.TipoDesglose = TmspConsComprasPeriodo.TmspDesgloseReporte.dsglsrprtLineaDeArticulos;

            // Supplier 2's March split by line: Granos holds Arroz's 100 and Limpieza holds
            // Jabon's 100.
            new TmspPersConsComprasPeriodo(new TmspStrtgyConsComprasPeriodoProveedor()).ObtenerDatos(lConsulta);

            Assert.Equal(2, lConsulta.TblDesglose.Rows.Count);
            Assert.Equal("Granos", lConsulta.TblDesglose.Rows[0]["NOMBRE"]);
            Assert.Equal(100m, Valor(lConsulta.TblDesglose, 0, "COMPRA_CANTIDAD_ACTUAL"));
            Assert.Equal("Limpieza", lConsulta.TblDesglose.Rows[1]["NOMBRE"]);
            Assert.Equal(200m, Valor(lConsulta.TblTotales, 0, "COMPRA_CANTIDAD_ACTUAL"));
        }

        [Fact]
        public void PeriodoDeUnArticulo()
        {
            TmspConsComprasPeriodo lConsulta = Periodo(3, TmspTipoConsultaCompras.tpcnsltArticulo);
            lConsulta.ArticuloId = 10;

            // Arroz in March at gross value: 100 + 100 = 200.
            new TmspPersConsComprasPeriodo(new TmspStrtgyConsComprasPeriodoArticulo()).ObtenerDatos(lConsulta);

            Assert.Equal(200m, Valor(lConsulta.TblTotales, 0, "COMPRA_CANTIDAD_ACTUAL"));
        }

        [Fact]
        public void MayoresComprasDeTodosLosProveedores()
        {
            TmspConsComprasMayores lConsulta = Mayores(TmspTipoConsultaCompras.tpcnsltTodos);
            lConsulta.NumMaximoElementos = 2;

            // Ranked by article with a limit of 2: Arroz 190 and Jabon 100 are kept, Frijol 75 is
            // left out. Shares of 365: 190 gives 52.05, 100 gives 27.40, and the kept 290 gives
            // 79.45.
            new TmspPersConsComprasMayores().ObtenerDatos(lConsulta);

            Assert.Equal(2, lConsulta.TblDesglose.Rows.Count);
            Assert.Equal("Arroz", lConsulta.TblDesglose.Rows[0]["NOMBRE"]);
            Assert.Equal(190m, Valor(lConsulta.TblDesglose, 0, "COMPRA_CANTIDAD"));
            Assert.Equal(52.05m, Valor(lConsulta.TblDesglose, 0, "PERC"));
            Assert.Equal("Jabon", lConsulta.TblDesglose.Rows[1]["NOMBRE"]);
            Assert.Equal(27.40m, Valor(lConsulta.TblDesglose, 1, "PERC"));
            Assert.Equal(365m, Valor(lConsulta.TblTotales, 0, "CANTIDAD_TOTAL"));
            Assert.Equal(290m, Valor(lConsulta.TblTotales, 0, "CANTIDAD_N_ELEMENTOS"));
            Assert.Equal(79.45m, Valor(lConsulta.TblTotales, 0, "PERC"));

            // A month whose total rounds to zero: the shares stay at 0, and a zero total is dropped.
            lConsulta.FechaInicial = new DateTime(FAnio, 5, 1);
            // The same object is reused, so NumMaximoElementos is still 2.
            lConsulta.FechaFinal = new DateTime(FAnio, 5, 31);
            // 1 Jabon at price 0, the only purchase in May, is listed but yields no totals row.
            TFixtureEmpresa.Compra(7, 6, 2, 2, new DateTime(FAnio, 5, 5), 12, 1, "PZA", 1, 0, 0);
            new TmspPersConsComprasMayores().ObtenerDatos(lConsulta);
            Assert.Equal(1, lConsulta.TblDesglose.Rows.Count);
            Assert.Equal(0, lConsulta.TblTotales.Rows.Count);

            // 1 Frijol at 0.4 now makes a totals row with 0.4 kept, while the listed row's share
            // stays at 0.
            TFixtureEmpresa.Compra(8, 6, 2, 2, new DateTime(FAnio, 5, 5), 11, 1, "PZA", 1, 0.4m, 0);
            new TmspPersConsComprasMayores().ObtenerDatos(lConsulta);
            Assert.Equal(0m, Valor(lConsulta.TblDesglose, 0, "PERC"));
            Assert.Equal(0.4m, Valor(lConsulta.TblTotales, 0, "CANTIDAD_N_ELEMENTOS"));
        }

        [Fact]
        public void MayoresComprasDeUnProveedor()
        {
            TmspConsComprasMayores lConsulta = Mayores(TmspTipoConsultaCompras.tpcnsltProveedor);
            lConsulta.ProveedorId = 1;

            // No limit is set, so both of supplier 1's articles are listed and the totals' share
            // is 100. Arroz gets 90 * 100 / 165 = 54.55.
            new TmspPersConsComprasMayores(new TmspStrtgyConsComprasMayoresProveedor()).ObtenerDatos(lConsulta);

            Assert.Equal(2, lConsulta.TblDesglose.Rows.Count);
            Assert.Equal("Arroz", lConsulta.TblDesglose.Rows[0]["NOMBRE"]);
            Assert.Equal(54.55m, Valor(lConsulta.TblDesglose, 0, "PERC"));
            Assert.Equal("Frijol", lConsulta.TblDesglose.Rows[1]["NOMBRE"]);
            Assert.Equal(165m, Valor(lConsulta.TblTotales, 0, "CANTIDAD_TOTAL"));
            Assert.Equal(100m, Valor(lConsulta.TblTotales, 0, "PERC"));
        }

        [Fact]
        public void MayoresComprasDeUnArticuloPorProveedor()
        {
            TmspConsComprasMayores lConsulta = Mayores(TmspTipoConsultaCompras.tpcnsltArticulo);
            lConsulta.ArticuloId = 10;
            lConsulta.TipoDesglose = TmspConsComprasMayores.TmspDesgloseConsulta.dsglscnsltProveedor;

            // Arroz by supplier over FAnio: Bodega Sur 100 ranks above Abarrotes Norte 90.
            // Supplier 3's 80 is from the year before and is not counted.
            new TmspPersConsComprasMayores(new TmspStrtgyConsComprasMayoresArticulo()).ObtenerDatos(lConsulta);

            Assert.Equal(2, lConsulta.TblDesglose.Rows.Count);
            Assert.Equal("Bodega Sur", lConsulta.TblDesglose.Rows[0]["NOMBRE"]);
            Assert.Equal(100m, Valor(lConsulta.TblDesglose, 0, "COMPRA_CANTIDAD"));
            Assert.Equal("Abarrotes Norte", lConsulta.TblDesglose.Rows[1]["NOMBRE"]);
            Assert.Equal(90m, Valor(lConsulta.TblDesglose, 1, "COMPRA_CANTIDAD"));
            Assert.Equal(190m, Valor(lConsulta.TblTotales, 0, "CANTIDAD_TOTAL"));
        }

        [Fact]
        public void ElAnioEnCursoTerminaEnElMesDelServidor()
        {
            TmspConsComprasAnio lConsulta = new TmspConsComprasAnio();

            // With no year set, one row per month comes back, up to the server's month. The last
            // row holds today's 10.
            new TmspPersConsComprasAnio().ObtenerDatos(lConsulta);

            Assert.Equal(FHoy.Month, lConsulta.TblDesglose.Rows.Count);
            Assert.Equal(10m, Valor(lConsulta.TblDesglose, FHoy.Month - 1, "COMPRA_CANTIDAD_ACTUAL"));
        }

        [Fact]
        public void UnPeriodoSinComprasNoTieneTotales()
        {
            // Nothing was bought in May in the base data, so TblTotales stays null both without
            // and with a breakdown.
            TmspConsComprasPeriodo lConsulta = Periodo(5, TmspTipoConsultaCompras.tpcnsltTodos);

            new TmspPersConsComprasPeriodo().ObtenerDatos(lConsulta);
            Assert.Null(lConsulta.TblTotales);

            lConsulta.DesglosarResultados = true;
            new TmspPersConsComprasPeriodo().ObtenerDatos(lConsulta);
            Assert.Null(lConsulta.TblTotales);
        }

        [Fact]
        public void ElAnioFiltradoPorTipoDeProveedor()
        {
            TmspConsComprasAnio lConsulta = new TmspConsComprasAnio
            {
                Anio = FAnio,
                FiltrarConsulta = true,
                TipoFiltro = TmspConsComprasAnio.TmspFiltroConsulta.fltrcnsltTipoDeProveedor,
                IdFiltro = 2
            };

            // Supplier type 2 matches only Bodega Sur, whose March purchases are 100 + 100.
            new TmspPersConsComprasAnio().ObtenerDatos(lConsulta);

            Assert.Equal(200m, Valor(lConsulta.TblDesglose, 2, "COMPRA_CANTIDAD_ACTUAL"));
            Assert.Equal(200m, Valor(lConsulta.TblTotales, 0, "COMPRA_CANTIDAD_ACTUAL"));
        }

        [Fact]
        public void LasEstrategiasDeArticuloDanUnidadesOImportes()
        {
            TmspConsComprasAnio lAnio = new TmspConsComprasAnio
            {
                Anio = FAnio,
                TipoConsulta = TmspTipoConsultaCompras.tpcnsltArticulo,
                TipoDatosConsulta = TmspTipoDatosConsulta.tpdtscnsltUnidades,
                ArticuloId = 10
            };
            // In units, Arroz's March is 10 boxes of 12 plus 5 pieces, 125 in all.
            new TmspPersConsComprasAnio(new TmspStrtgyConsComprasAnioArticulo()).ObtenerDatos(lAnio);
            Assert.Equal(125m, Valor(lAnio.TblDesglose, 2, "COMPRA_CANTIDAD_ACTUAL"));

            TmspConsComprasPeriodo lPeriodo = Periodo(3, TmspTipoConsultaCompras.tpcnsltArticulo);
            lPeriodo.ArticuloId = 10;
            lPeriodo.TipoDatosConsulta = TmspTipoDatosConsulta.tpdtscnsltUnidades;
            new TmspPersConsComprasPeriodo(new TmspStrtgyConsComprasPeriodoArticulo()).ObtenerDatos(lPeriodo);
            Assert.Equal(125m, Valor(lPeriodo.TblTotales, 0, "COMPRA_CANTIDAD_ACTUAL"));

            TmspConsComprasMayores lMayores = Mayores(TmspTipoConsultaCompras.tpcnsltArticulo);
            lMayores.ArticuloId = 10;
            lMayores.TipoDesglose = TmspConsComprasMayores.TmspDesgloseConsulta.dsglscnsltProveedor;
            lMayores.TipoDatosConsulta = TmspTipoDatosConsulta.tpdtscnsltUnidades;
            // Row 0 holds 5 and the other row holds 120, so the rows here are not ordered by the
            // unit figure.
            new TmspPersConsComprasMayores(new TmspStrtgyConsComprasMayoresArticulo()).ObtenerDatos(lMayores);
            Assert.Equal(5m, Valor(lMayores.TblDesglose, 0, "COMPRA_CANTIDAD"));
            Assert.Equal(125m, Valor(lMayores.TblTotales, 0, "CANTIDAD_TOTAL"));
        }

        [Fact]
        public void UnErrorDeLaBaseDeDatosLlegaComoTmspException()
        {
            TmspConsComprasMayores lConsulta = Mayores(TmspTipoConsultaCompras.tpcnsltTodos);
            // A limit of -1 makes the database reject the query, and the error reaches the caller
            // as TmspException.
            lConsulta.NumMaximoElementos = -1;
            TmspPersConsComprasMayores lPersistor = new TmspPersConsComprasMayores();

            Assert.Throws<TmspException>(() => lPersistor.ObtenerDatos(lConsulta));

            // The same persistor then runs normally, so the failed call leaves it usable; with a
            // limit of 1 only Arroz is returned.
            lConsulta.NumMaximoElementos = 1;
            lPersistor.ObtenerDatos(lConsulta);
            Assert.Equal(1, lConsulta.TblDesglose.Rows.Count);
        }
    }
}
