// Working replacement of the maker's framework (BrilalinComun), which cannot be had: only the
// members that BradeMex calls, written from their callers, over FirebirdSql.Data.FirebirdClient.
using System;
using System.Data;
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;

namespace BrilalinComun
{
    public interface ImspConsulta
    {
    }

    /// <summary>
    /// A database error; the provider's exception travels inside.
    /// </summary>
    public class TmspException : ApplicationException
    {
        public TmspException(Exception AInterna)
            : base(AInterna.Message, AInterna)
        {
        }
    }

    public class TmspCommon
    {
        /// <summary>
        /// Read: read-only; trsxOutOfForm: read-write.
        /// </summary>
        public enum TmspTransactionType
        {
            Read,
            trsxOutOfForm
        }
    }

    /// <summary>
    /// One connection with one current query and at most one open transaction.
    /// </summary>
    public class TmspSesionBD
    {
        private readonly FbConnection FConexion;
        private FbTransaction FTransaccion;
        private FbCommand FQuery;
        private TmspCommon.TmspTransactionType FTipoTransaccion;
        private Boolean FEspera = true;

        public TmspSesionBD(String ACadenaConexion)
        {
            FConexion = new FbConnection(ACadenaConexion);
        }

        public String CadenaConexion
        {
            get { return FConexion.ConnectionString; }
        }

        public void SetTransactionType(TmspCommon.TmspTransactionType ATipo)
        {
            SetTransactionType(ATipo, true);
        }

        /// <summary>
        /// AEspera: whether the transaction waits for a locked record instead of failing at once.
        /// </summary>
        public void SetTransactionType(TmspCommon.TmspTransactionType ATipo, Boolean AEspera)
        {
            FTipoTransaccion = ATipo;
            FEspera = AEspera;
        }

        /// <summary>
        /// Begins a transaction of the type set, or keeps the one already open.
        /// </summary>
        public void StartTransaction(Object ADueno)
        {
            if (FTransaccion != null)
                return;
            try
            {
                if (FConexion.State != ConnectionState.Open)
                    FConexion.Open();
                FbTransactionBehavior lComportamiento = FbTransactionBehavior.ReadCommitted |
                    FbTransactionBehavior.RecVersion |
                    (FEspera ? FbTransactionBehavior.Wait : FbTransactionBehavior.NoWait) |
                    (FTipoTransaccion == TmspCommon.TmspTransactionType.Read
                        ? FbTransactionBehavior.Read : FbTransactionBehavior.Write);
                FTransaccion = FConexion.BeginTransaction(
                    new FbTransactionOptions { TransactionBehavior = lComportamiento });
            }
            catch (FbException ex)
            {
                throw new TmspException(ex);
            }
        }

        public void CommitTransaction(Object ADueno)
        {
            CerrarTransaccion(true);
        }

        public void RollbackTransaction(Object ADueno)
        {
            CerrarTransaccion(false);
        }

        private void CerrarTransaccion(Boolean AConfirmar)
        {
            if (FTransaccion == null)
                return;
            try
            {
                if (AConfirmar)
                    FTransaccion.Commit();
                else
                    FTransaccion.Rollback();
            }
            catch (FbException ex)
            {
                throw new TmspException(ex);
            }
            finally
            {
                FTransaccion = null;
            }
        }

        /// <summary>
        /// Replaces the current query; its parameters start empty.
        /// </summary>
        public void SetQuery(String ASql)
        {
            FQuery = new FbCommand(ASql, FConexion, FTransaccion);
        }

        public void SetQueryParam(String ANombre, Object AValor)
        {
            FQuery.Parameters.AddWithValue(ANombre, AValor);
        }

        public void SetQueryParamAsId(String ANombre, Int32 AId)
        {
            FQuery.Parameters.Add(ANombre, FbDbType.Integer).Value = AId;
        }

        public void SetQueryParamReturn(String ANombre)
        {
            FQuery.Parameters.Add(ANombre, FbDbType.Integer).Direction = ParameterDirection.Output;
        }

        public Object GetQueryParamReturn(String ANombre)
        {
            return FQuery.Parameters[ANombre].Value;
        }

        public DbDataReader EjecutarQuery()
        {
            try
            {
                return FQuery.ExecuteReader();
            }
            catch (FbException ex)
            {
                throw new TmspException(ex);
            }
        }

        /// <summary>
        /// Fills a new table through a data adapter, so its columns stay writable.
        /// </summary>
        public DataTable EjecutarQueryVista()
        {
            DataTable ldt = new DataTable();
            try
            {
                new FbDataAdapter(FQuery).Fill(ldt);
            }
            catch (FbException ex)
            {
                throw new TmspException(ex);
            }
            return ldt;
        }

        /// <summary>
        /// Runs EXECUTE PROCEDURE; its outputs are read with GetQueryParamReturn.
        /// </summary>
        public void EjecutarQueryProcedure()
        {
            try
            {
                FQuery.ExecuteNonQuery();
            }
            catch (FbException ex)
            {
                throw new TmspException(ex);
            }
        }
    }
}
