// Working replacement of the maker's framework (BrilalinComun), which cannot be had: only the
// members that BradeMex calls, written from their callers.
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace BrilalinComun
{
    /// <summary>
    /// Base of the persistors: the session they run on and its transaction.
    /// </summary>
    public abstract class TmspPersistor
    {
        protected TmspSesionBD FSesionBD;

        /// <summary>
        /// The persistors' reads run in a read-only transaction.
        /// </summary>
        protected void ConfigTransaction()
        {
            FSesionBD.SetTransactionType(TmspCommon.TmspTransactionType.Read);
        }

        protected void StartTransaction(Object ADueno)
        {
            FSesionBD.StartTransaction(ADueno);
        }

        protected void CommitTransaction(Object ADueno)
        {
            FSesionBD.CommitTransaction(ADueno);
        }
    }

    /// <summary>
    /// Persistor of a saved query: it runs the query on the session "Empresa" and keeps its
    /// settings for the user.
    /// </summary>
    public abstract class TmspPersConsulta : TmspPersistor
    {
        protected readonly TmspPersValorSerializado FPersValorSerializado = new TmspPersValorSerializado();

        protected TmspPersConsulta()
        {
            FSesionBD = TmspStrgyVarGlobales.GetInstancia().GetSesion("Empresa");
        }

        public abstract void ObtenerDatos(ImspConsulta AConsulta);

        public abstract String GetLlaveRegistry();

        protected abstract String GetNombreValorRegistry();

        protected abstract ImspConsulta Recuperar();

        protected abstract void GuardarSerializado(ImspConsulta AConsulta);

        /// <summary>
        /// Saves the query's settings under this persistor's key and value name.
        /// </summary>
        public void GuardarConsulta(ImspConsulta AConsulta)
        {
            FPersValorSerializado.LlaveRegistry = GetLlaveRegistry();
            FPersValorSerializado.NombreValor = GetNombreValorRegistry();
            GuardarSerializado(AConsulta);
        }

        /// <summary>
        /// The settings saved last, or null when none were saved.
        /// </summary>
        public ImspConsulta RecuperarConsulta()
        {
            FPersValorSerializado.LlaveRegistry = GetLlaveRegistry();
            FPersValorSerializado.NombreValor = GetNombreValorRegistry();
            return Recuperar();
        }

        protected void RedactarError(TmspException AError, String AAccion)
        {
            Trace.TraceError("No se pudo " + AAccion + " la consulta: " + AError.Message);
        }
    }

    /// <summary>
    /// Keeps a value as XML per key and value name. There is no Windows registry here, so each
    /// value is a file under the user's application-data folder, the key's parts as folders.
    /// </summary>
    public class TmspPersValorSerializado
    {
        public String LlaveRegistry { get; set; }

        public String NombreValor { get; set; }

        private String GetArchivo()
        {
            String lCarpeta = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData,
                    Environment.SpecialFolderOption.Create),
                Path.Combine(LlaveRegistry.Split('\\', StringSplitOptions.RemoveEmptyEntries)));
            return Path.Combine(lCarpeta, NombreValor + ".xml");
        }

        public void Guardar<T>(T AValor)
        {
            String lArchivo = GetArchivo();
            Directory.CreateDirectory(Path.GetDirectoryName(lArchivo));
            using (FileStream lFlujo = File.Create(lArchivo))
                new XmlSerializer(typeof(T)).Serialize(lFlujo, AValor);
        }

        public T Recuperar<T>()
        {
            String lArchivo = GetArchivo();
            if (!File.Exists(lArchivo))
                return default(T);
            using (FileStream lFlujo = File.OpenRead(lArchivo))
                return (T)new XmlSerializer(typeof(T)).Deserialize(lFlujo);
        }
    }
}
