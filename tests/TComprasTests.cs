/*
 * Checks the purchase history and discount-policy lookups against a real database whose rows the
 * constructor rebuilds before every test. xUnit creates a new instance for each test, so the
 * constructor empties the tables through Limpiar. It then inserts currencies, suppliers, articles,
 * purchases and policies, all dated relative to the server's current date. The "Empresa"
 * collection shares the fixture that registers the database session, and it keeps these tests from
 * running in parallel with the other tests in that collection. The tests read past purchases
 * through TbradeMex and policies in force on a given day through the Politicas helper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using BrilalinComun;
using BrilalinInventarios;
using Xunit;

namespace BradeMex.Tests
{
    /// <summary>
    /// Aceite (20) was bought 10 days ago from supplier 1 (MXN), 2 boxes of 12 at 120 with 5% off,
    /// after an older purchase, and 5 months ago from supplier 2 (USD), 10 pieces at 15.50. Sal
    /// (21) has a price entry but was never bought. Supplier 1 has volume, article and promotion
    /// policies for Aceite.
    /// </summary>
    [Collection("Empresa")]
    public class TComprasTests
    {
        /// <summary>
        /// Server date with the time cut off; every purchase and policy date is an offset from it,
        /// so the data keeps the same relation to whatever day the tests run.
        /// </summary>
        private readonly DateTime FHoy;

        public TComprasTests()
        {
            FHoy = TmspInfoServerBd.GetFechaHoraServer().Date;
            // Must run before the inserts, so that rows left by another test cannot add extra
            // purchases or policies to the expected counts.
            TFixtureEmpresa.Limpiar();
            TFixtureEmpresa.Ejecutar("INSERT INTO MONEDAS VALUES (@p0, @p1)", 1, "MXN");
            TFixtureEmpresa.Ejecutar("INSERT INTO MONEDAS VALUES (@p0, @p1)", 2, "USD");
            TFixtureEmpresa.Ejecutar("INSERT INTO PROVEEDORES VALUES (@p0, @p1, @p2, NULL)", 1, "Abarrotes Norte", 1);
            TFixtureEmpresa.Ejecutar("INSERT INTO PROVEEDORES VALUES (@p0, @p1, @p2, NULL)", 2, "Importadora Pacifico", 2);
            TFixtureEmpresa.Ejecutar("INSERT INTO ARTICULOS VALUES (@p0, @p1, @p2, NULL)", 20, "Aceite", "LT");
            TFixtureEmpresa.Ejecutar("INSERT INTO ARTICULOS VALUES (@p0, @p1, @p2, NULL)", 21, "Sal", "KG");
            TFixtureEmpresa.Ejecutar("INSERT INTO PRECIOS_COMPRA VALUES (@p0, @p1)", 1, 20);
            TFixtureEmpresa.Ejecutar("INSERT INTO PRECIOS_COMPRA VALUES (@p0, @p1)", 2, 20);
            TFixtureEmpresa.Ejecutar("INSERT INTO PRECIOS_COMPRA VALUES (@p0, @p1)", 1, 21);
            // Oldest purchase from supplier 1, 400 days ago: 1 box of 12 at 100. The tests expect
            // it to be hidden by the 10-day-old purchase from the same supplier.
            TFixtureEmpresa.Compra(1, 1, 1, 1, FHoy.AddDays(-400), 20, 1, "CAJA", 12, 100, 0);
            TFixtureEmpresa.Compra(2, 2, 1, 1, FHoy.AddDays(-10), 20, 2, "CAJA", 12, 120, 5);
            // Five months ago, so a three-month limit in GetUltimasCompras drops it while a limit
            // of 0 keeps it.
            TFixtureEmpresa.Compra(3, 3, 2, 1, FHoy.AddMonths(-5), 20, 10, "PZA", 1, 15.5m, 0);

            // Day offsets are relative to FHoy: policy 1 covers today, policy 2 ended 31 days ago
            // and policy 6 starts tomorrow.
            Politica(1, "V", "Volumen mayoreo", -30, 30, null, "N");
            Politica(2, "V", "Volumen vencido", -60, -31, null, "N");
            Politica(3, "A", "Articulo aceite", -30, 30, 4, "S");
            // An article policy at 0%; the expected list for FHoy holds only one article policy,
            // the 4% one.
            Politica(4, "A", "Articulo sin descuento", -30, 30, 0, "N");
            Politica(5, "P", "Promocion fin de mes", -30, 30, 1.5m, "N");
            Politica(6, "P", "Promocion futura", 1, 30, 6, "N");
            // Steps for policy 1 go in out of order (50, 1, 10 units), so the step test can check
            // that they come back sorted by units.
            foreach (Decimal[] lEscalon in new[] { new[] { 50m, 8m }, new[] { 1m, 2m }, new[] { 10m, 5m } })
                TFixtureEmpresa.Ejecutar("INSERT INTO POLITICAS_DSCTO_CM_DET VALUES (@p0, @p1, @p2, @p3)",
                    1, 20, lEscalon[0], lEscalon[1]);
            // Single step of policy 2: 3% from 1 unit.
            TFixtureEmpresa.Ejecutar("INSERT INTO POLITICAS_DSCTO_CM_DET VALUES (@p0, @p1, @p2, @p3)", 2, 20, 1, 3);
        }

        /// <summary>
        /// Inserts a policy for supplier 1 and article 20, valid from FHoy+ADiaIni to FHoy+ADiaFin;
        /// the volume policies pass null for ADescuento and get their percentages from
        /// POLITICAS_DSCTO_CM_DET rows.
        /// </summary>
        private void Politica(Int32 AId, String ATipo, String ANombre, Int32 ADiaIni, Int32 ADiaFin,
            Decimal? ADescuento, String AExclusivo)
        {
            TFixtureEmpresa.Ejecutar("INSERT INTO POLITICAS_DSCTO_CM VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                AId, ATipo, ANombre, 1, 20, FHoy.AddDays(ADiaIni), FHoy.AddDays(ADiaFin), ADescuento, AExclusivo);
        }

        /// <summary>
        /// Query object for the seeded article and supplier 1 as of AFecha; the tests read its
        /// lists through its properties and through ObtenerDetallePoliticaVolumen.
        /// </summary>
        private static TmspPoliticasDesctosVigentesSpCM Politicas(DateTime AFecha)
        {
            return new TmspPoliticasDesctosVigentesSpCM
            {
                Articulo = new TmspBoArticulo { Id = 20 },
                ProveedorId = 1,
                Fecha = AFecha
            };
        }

        [Fact]
        public void UltimasComprasPorProveedorLaMasRecientePrimero()
        {
            // A month limit of 0 is expected to keep purchases of any age: both suppliers come
            // back, one row each, most recent first.
            DataTable lCompras = new TbradeMex().GetUltimasCompras(new TmspBoArticulo { Id = 20 }, 0);

            Assert.Equal(2, lCompras.Rows.Count);
            DataRow lFila = lCompras.Rows[0];
            Assert.Equal("Abarrotes Norte", lFila["NOMBRE"]);
            Assert.Equal(FHoy.AddDays(-10), lFila["FECHA_COM"]);
            Assert.Equal(120m, Convert.ToDecimal(lFila["PRECIO_UNIDAD_COMPRA"]));
            // Unit price is the box price over its content, 120 / 12 = 10; the 5% line discount is
            // not taken out.
            Assert.Equal(10m, Convert.ToDecimal(lFila["PRECIO_UNITARIO"]));
            Assert.Equal("CAJA", lFila["UNIDAD_COMPRA"]);
            Assert.Equal("MXN", lFila["MONEDA"]);
            Assert.Equal("LT", lFila["UNIDAD_VENTA"]);
            // S for supplier 1, which has policies on this article; N for supplier 2, which has
            // none.
            Assert.Equal("S", lFila["APLICA_POL_DSCTO"]);
            lFila = lCompras.Rows[1];
            Assert.Equal("Importadora Pacifico", lFila["NOMBRE"]);
            Assert.Equal(15.5m, Convert.ToDecimal(lFila["PRECIO_UNITARIO"]));
            Assert.Equal("USD", lFila["MONEDA"]);
            Assert.Equal("N", lFila["APLICA_POL_DSCTO"]);
        }

        [Fact]
        public void ElLimiteDeMesesDejaFueraLaCompraAnterior()
        {
            // With a three-month limit only the 10-day-old purchase remains, and the
            // five-month-old one from supplier 2 is left out.
            DataTable lCompras = new TbradeMex().GetUltimasCompras(new TmspBoArticulo { Id = 20 }, 3);

            Assert.Equal(1, lCompras.Rows.Count);
            Assert.Equal(1, lCompras.Rows[0]["PROVEEDOR_ID"]);
        }

        [Fact]
        public void SoloElArticuloCompradoTieneCompras()
        {
            Assert.True(new TbradeMex().ExistenComprasDelArticulo(new TmspBoArticulo { Id = 20 }));
            // Sal has a price entry but no purchase line, so a price entry alone does not count as
            // a purchase.
            Assert.False(new TbradeMex().ExistenComprasDelArticulo(new TmspBoArticulo { Id = 21 }));
        }

        [Fact]
        public void PoliticasVigentesPorTipo()
        {
            List<TmspPoliticaVigCM> lPoliticas = Politicas(FHoy).PoliticasVigentes;

            // Three policies are in force today, ordered volume, article, promotion. Policy 2 has
            // ended, policy 6 has not started, and policy 4 at 0% is not listed.
            Assert.Equal(3, lPoliticas.Count);
            Assert.Equal("V", lPoliticas[0].Tipo);
            Assert.Equal(1, lPoliticas[0].Id);
            Assert.Equal("Volumen mayoreo", lPoliticas[0].Nombre);
            // The volume policy has no percentage of its own; the expected 8 equals its largest
            // step.
            Assert.Equal(8m, lPoliticas[0].PctjeDscto);
            Assert.False(lPoliticas[0].Exclusiva);
            Assert.Equal("A", lPoliticas[1].Tipo);
            Assert.Equal("Articulo aceite", lPoliticas[1].Nombre);
            Assert.Equal(4m, lPoliticas[1].PctjeDscto);
            Assert.True(lPoliticas[1].Exclusiva);
            Assert.Equal("P", lPoliticas[2].Tipo);
            Assert.Equal(1.5m, lPoliticas[2].PctjeDscto);

            // Forty-five days ago only policy 2, running from day -60 to day -31, covers the date.
            List<TmspPoliticaVigCM> lVolumen = Politicas(FHoy.AddDays(-45)).PoliticasVigentesVol;
            Assert.Single(lVolumen);
            Assert.Equal("Volumen vencido", lVolumen[0].Nombre);
        }

        [Fact]
        public void EscalonesDeUnaPoliticaDeVolumenPorUnidades()
        {
            List<TmspPoliticaVigDetCM> lEscalones = Politicas(FHoy).ObtenerDetallePoliticaVolumen(1);

            // Steps come back ascending by units whatever the insertion order, each with its own
            // percentage.
            Assert.Equal(new[] { 1m, 10m, 50m }, lEscalones.ConvertAll(e => e.Unidades));
            Assert.Equal(new[] { 2m, 5m, 8m }, lEscalones.ConvertAll(e => e.PctjeDscto));
        }
    }
}
