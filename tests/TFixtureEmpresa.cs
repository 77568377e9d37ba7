using System;
using BrilalinComun;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

namespace BradeMex.Tests
{
    /// <summary>
    /// Does what a caller does before using the library: system, user and the session "Empresa"
    /// on the database that BRADEMEX_BD names.
    /// </summary>
    public class TFixtureEmpresa
    {
        public static readonly String CadenaConexion =
            Environment.GetEnvironmentVariable("BRADEMEX_BD") ??
            "DataSource=localhost;Database=/var/lib/firebird/3.0/data/brademex.fdb;User=BRADEMEX;Password=brademex;Charset=UTF8";

        public TFixtureEmpresa()
        {
            TmspStrgyVarGlobales.GetInstancia().Sistema = "BradeMexPruebas";
            TmspStrgyVarGlobales.GetInstancia().Usuario.Nombre = "pruebas";
            TmspStrgyVarGlobales.GetInstancia().RegistrarSesion("Empresa", new TmspSesionBD(CadenaConexion));
        }

        /// <summary>
        /// Runs one statement of test data on a connection of its own; @p0, @p1... take AValores.
        /// </summary>
        public static void Ejecutar(String ASql, params Object[] AValores)
        {
            using (FbConnection lConexion = new FbConnection(CadenaConexion))
            {
                lConexion.Open();
                using (FbCommand lQuery = new FbCommand(ASql, lConexion))
                {
                    for (Int32 i = 0; i < AValores.Length; i++)
                        lQuery.Parameters.AddWithValue("@p" + i, AValores[i]);
                    lQuery.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Empties every table, so each test starts from its own data.
        /// </summary>
        public static void Limpiar()
        {
            foreach (String lTabla in new[] { "DOCTOS_CM_DET", "DOCTOS_CM", "PRECIOS_COMPRA",
                "POLITICAS_DSCTO_CM_DET", "POLITICAS_DSCTO_CM", "ARTICULOS", "LINEAS_ARTICULOS",
                "GRUPOS_LINEAS", "PROVEEDORES", "TIPOS_PROV", "MONEDAS", "ALMACENES" })
                Ejecutar("DELETE FROM " + lTabla);
        }

        /// <summary>
        /// One purchase line; its document is created with it when new.
        /// </summary>
        public static void Compra(Int32 ALineaId, Int32 ADoctoId, Int32 AProveedorId, Int32 AAlmacenId,
            DateTime AFecha, Int32 AArticuloId, Decimal AUnidades, String AUmed, Decimal AContenido,
            Decimal APrecio, Decimal APctjeDscto)
        {
            Ejecutar("UPDATE OR INSERT INTO DOCTOS_CM VALUES (@p0, @p1, @p2, @p3)",
                ADoctoId, AProveedorId, AAlmacenId, AFecha.Date);
            Ejecutar("INSERT INTO DOCTOS_CM_DET VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                ALineaId, ADoctoId, AArticuloId, AUnidades, AUmed, AContenido, APrecio, APctjeDscto);
        }
    }

    [CollectionDefinition("Empresa")]
    public class TColeccionEmpresa : ICollectionFixture<TFixtureEmpresa>
    {
    }
}
