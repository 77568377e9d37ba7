// Working replacement of the maker's framework (BrilalinComun), which cannot be had: only the
// members that BradeMex calls, written from their callers, over FirebirdSql.Data.FirebirdClient.
using System;
using System.Collections.Generic;
using FirebirdSql.Data.FirebirdClient;

namespace BrilalinComun
{
    public class TmspUsuario
    {
        public String Nombre { get; set; }
    }

    /// <summary>
    /// The program's globals: system name, user and the database sessions by name.
    /// </summary>
    public class TmspStrgyVarGlobales
    {
        private static readonly TmspStrgyVarGlobales FInstancia = new TmspStrgyVarGlobales();
        private readonly Dictionary<String, TmspSesionBD> FSesiones = new Dictionary<String, TmspSesionBD>();

        public static TmspStrgyVarGlobales GetInstancia()
        {
            return FInstancia;
        }

        public String Sistema { get; set; }

        public TmspUsuario Usuario { get; } = new TmspUsuario();

        public void RegistrarSesion(String ANombre, TmspSesionBD ASesion)
        {
            FSesiones[ANombre] = ASesion;
        }

        public TmspSesionBD GetSesion(String ANombre)
        {
            return FSesiones[ANombre];
        }
    }

    public static class TmspInfoServerBd
    {
        /// <summary>
        /// The server's CURRENT_TIMESTAMP, read on a connection of its own to the "Empresa"
        /// database, so the session's query and transaction are left alone.
        /// </summary>
        public static DateTime GetFechaHoraServer()
        {
            try
            {
                using (FbConnection lConexion = new FbConnection(
                    TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa").CadenaConexion))
                {
                    lConexion.Open();
                    using (FbCommand lQuery = new FbCommand("SELECT CURRENT_TIMESTAMP FROM RDB$DATABASE", lConexion))
                        return (DateTime)lQuery.ExecuteScalar();
                }
            }
            catch (FbException ex)
            {
                throw new TmspException(ex);
            }
        }
    }
}
