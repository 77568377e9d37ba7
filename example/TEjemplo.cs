/*
 * Command-line report over the BradeMex library: it reads an article id and a supplier id from the
 * arguments and registers the database session "Empresa" in the global singleton. It then prints
 * three things from that session in turn: the article's last purchases read from a data table, the
 * supplier's discount policies in force today with the steps of each volume policy, and the
 * article's purchases month by month for a year.
 */
using System;
using System.Data;
using BradeMex;
using BrilalinComun;
using BrilalinInventarios;

/// <summary>
/// A caller of the library: for the article and the supplier given on the command line, prints
/// the article's last purchases, the supplier's discount policies in force today and this year's
/// purchases of the article month by month.
/// </summary>
public static class TEjemplo
{
    public static void Main(String[] AArgumentos)
    {
        // Both arguments are required; a missing one throws IndexOutOfRangeException and
        // non-numeric text throws FormatException.
        Int32 lnArticuloId = Int32.Parse(AArgumentos[0]);
        Int32 lnProveedorId = Int32.Parse(AArgumentos[1]);

        TmspStrgyVarGlobales.GetInstancia().Sistema = "BradeMex";
        TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre = Environment.UserName;
        // The session must be registered before any persistor is built, because TmspPersConsulta's
        // constructor looks up "Empresa". The BRADEMEX_BD environment variable, when set, replaces
        // the built-in connection string.
        TmspStrgyVarGlobales.GetInstancia().RegistrarSesion("Empresa", new TmspSesionBD(
            Environment.GetEnvironmentVariable("BRADEMEX_BD") ??
            "DataSource=localhost;Database=/var/lib/firebird/3.0/data/brademex.fdb;User=BRADEMEX;Password=brademex;Charset=UTF8"));
        TmspBoArticulo lArticulo = new TmspBoArticulo { Id = lnArticuloId };

        Console.WriteLine("Ultimas compras del articulo " + lnArticuloId + ":");
        foreach (DataRow ldr in new TbradeMex().GetUltimasCompras(lArticulo, 0).Rows)
            Console.WriteLine("  {0:d}  {1}: {2} {3} de {4} a {5:0.00} {6} ({7:0.00} por {8}), descuento {9:0.##}%, politica de volumen: {10}",
                ldr["FECHA_COM"], ldr["NOMBRE"], ldr["UNIDAD_COMPRA"], ldr["CONTENIDO_UMED"], ldr["UNIDAD_VENTA"],
                ldr["PRECIO_UNIDAD_COMPRA"], ldr["MONEDA"], ldr["PRECIO_UNITARIO"], ldr["UNIDAD_VENTA"],
                ldr["PCTJE_DSCTO"], ldr["APLICA_POL_DSCTO"]);

        TmspPoliticasDesctosVigentesSpCM lPoliticas = new TmspPoliticasDesctosVigentesSpCM
        {
            Articulo = lArticulo,
            ProveedorId = lnProveedorId,
            Fecha = DateTime.Today
        };
        Console.WriteLine("Politicas de descuento vigentes hoy del proveedor " + lnProveedorId + ":");
        foreach (TmspPoliticaVigCM lPolitica in lPoliticas.PoliticasVigentes)
        {
            Console.WriteLine("  {0} {1}: {2:0.##}%{3}", lPolitica.Tipo, lPolitica.Nombre, lPolitica.PctjeDscto,
                lPolitica.Exclusiva ? ", exclusiva" : "");
            // Only policies of type "V" list their steps; each step gives the number of units from
            // which its percent applies.
            if (lPolitica.Tipo == "V")
                foreach (TmspPoliticaVigDetCM lEscalon in lPoliticas.ObtenerDetallePoliticaVolumen(lPolitica.Id))
                    Console.WriteLine("    desde {0:0.##} unidades: {1:0.##}%", lEscalon.Unidades, lEscalon.PctjeDscto);
        }

        TmspConsComprasAnio lConsulta = new TmspConsComprasAnio
        {
            TipoConsulta = TmspTiposComunesCompras.TmspTipoConsultaCompras.tpcnsltArticulo,
            ArticuloId = lnArticuloId
        };
        // No year is set on lConsulta beforehand, so the year printed next is whatever lConsulta
        // holds after ObtenerDatos.
        new TmspPersConsComprasAnio(new TmspStrtgyConsComprasAnioArticulo()).ObtenerDatos(lConsulta);
        Console.WriteLine("Compras netas del articulo en " + lConsulta.Anio + ":");
        foreach (DataRow ldr in lConsulta.TblDesglose.Rows)
            Console.WriteLine("  {0,-10} {1,10:0.00}", ldr["NOMBRE"], ldr["COMPRA_CANTIDAD_ACTUAL"]);
    }
}
