/*
 * Implements the Dexterra adapter contract for a Beldavia V3 server by forwarding each call to the
 * static Utility class. Insert, update and delete first deserialize the command's
 * Definition.SourceText into a CommandUtility and then branch on its MetadataType string. The
 * transaction object handed back and forth is an Updater built by StartTransaction from the user
 * resolved from the connection text; commit calls its Update and rollback calls its Undo. The
 * connection handle is the user object from Utility.GetUser. Most operations log entry, exit and
 * errors through one shared logger and rethrow after logging; SelectRecordsForUpdate and
 * StartTransaction swallow the error instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using Dexterra.Server.MetaData;
using Dexterra.Server.Adapter;
using Beldavia.Core.DataManager;
using Command = Dexterra.Server.MetaData.Command;

namespace Beldavia.DexterraAdapter.BeldaviaV3Server
{
    /// <summary>
    /// Some interface members have two forms, one taking a raw connection string and one taking a
    /// ConnectionDefinition; the ConnectionDefinition forms are written as explicit interface
    /// implementations that pass its ConnectionText to the same Utility call.
    /// </summary>
    public class Adapter : IAdapter, IConnection, IDiscovery, ITransaction
    {
        #region Private Fields
        /// <summary>
        /// These strings are compared with CommandUtility.MetadataType using ordinal ==, so case
        /// and spacing must match exactly; a MetadataType that matches no branch makes a write call
        /// return without touching any records.
        /// </summary>
        private const string TYPE_ENTITY_FAMILIES = "TYPE_ENTITY_FAMILIES";
        private const string TYPE_RELATIONSHIP_FAMILIES = "TYPE_RELATIONSHIP_FAMILIES";
        private const string TYPE_SYSTEM_CODES = "TYPE_SYSTEM_CODES";
        private const string TYPE_UOMS = "TYPE_UOMS";
        /// <summary>
        /// Used as the source label on every log line this class writes.
        /// </summary>
        private const string ADAPTER_NAME = "Beldavia V3 Adapter";
        /// <summary>
        /// Taken from the shared Logger.instance and passed by ref into every Utility call, so
        /// adapter and utility log through the same object.
        /// </summary>
        private Logger _logger;
        #endregion

        #region Constructor
        public Adapter()
        {
            _logger = Logger.instance;
            _logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Adapter Created");
        }
        #endregion

        #region IAdapter Interface Implementation

        /// <summary>
        /// Reports transaction support without checking the connection; the transaction object it
        /// pairs with is the Updater returned by StartTransaction.
        /// </summary>
        public bool SupportsTransactions(ref ConnectionDefinition connDefinition,
            ref Context context)
        {
            return true;
        }

        /// <summary>
        /// Only entity-family commands are handled; a relationship-family or any other MetadataType
        /// passes through without any delete being done.
        /// </summary>
        public void DeleteRecords(ref Command removeCommand, ref IList viewColumns, ref object connection,
            ref object transaction, ref DataRow[] records, ref Context context)
        {
            Updater updater = null;

            _logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Entering DeleteRecords");
            try
            {
                // With no transaction, updater stays null and Utility receives null; a transaction
                // that is not an Updater throws InvalidCastException, which is logged and
                // rethrown.
                if (transaction != null)
                {
                    updater = (Updater)transaction;
                }
                
                // The command's SourceText must be XML that deserializes to CommandUtility; a
                // failure here goes to the catch block, is logged, and propagates to the caller.
                CommandUtility cmdUtility = (CommandUtility)XmlUtils.Deserialize(typeof(CommandUtility), removeCommand.Definition.SourceText);
                
                if (cmdUtility.MetadataType == TYPE_ENTITY_FAMILIES)
                {
                    Utility.DeleteEntity(ref _logger, cmdUtility, ref removeCommand, ref viewColumns, ref connection, ref transaction,
                        ref records, ref context, ref updater);
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, ex.Message + "\r\n" + ex.StackTrace);
                throw;
            }

            _logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Exiting DeleteRecords");
        }

        /// <summary>
        /// Follows the same path as InsertRecords except that it passes false to the Utility
        /// insert/update routines, and it does no empty-batch check.
        /// </summary>
        public void UpdateRecords(ref Command editCommand, ref IList viewColumns, ref object connection,
            ref object transaction, ref DataRow[] records, ref Context context)
        {
            Updater updater = null;

            _logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Entering UpdateRecords");
            try
            {
                if (transaction != null)
                {
                    updater = (Updater)transaction;
                }

                CommandUtility cmdUtility = (CommandUtility)XmlUtils.Deserialize(typeof(CommandUtility), editCommand.Definition.SourceText);
                if (cmdUtility.MetadataType == TYPE_ENTITY_FAMILIES)
                {
                    // The false flag selects update mode in the routine that is shared with
                    // InsertRecords.
                    Utility.InsertUpdateEntity(ref _logger, false, cmdUtility, ref editCommand, ref viewColumns, ref connection, ref transaction, ref records,
                        ref context, ref updater);
                }
                else if (cmdUtility.MetadataType == TYPE_RELATIONSHIP_FAMILIES)
                {
                    Utility.InsertUpdateRelationship(ref _logger, false, cmdUtility, ref editCommand, ref viewColumns, ref connection, ref transaction, ref records,
                        ref context, ref updater);
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, ex.Message + "\r\n" + ex.StackTrace);
                throw;
            }

            _logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Exiting UpdateRecords");
        }

        public void InsertRecords(ref Command addCommand, ref IList viewColumns, ref object connection,
            ref object transaction, ref DataRow[] records, ref Context context)
        {
            Updater updater = null;

            _logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Entering InsertRecords");
            try
            {
                // An empty batch returns before the command is deserialized or the transaction is
                // cast; the finally-less return also skips the "Exiting" log line.
                if (records.Length <= 0)
                {
                    return;
                }
                if (transaction != null)
                {
                    updater = (Updater)transaction;
                }

                CommandUtility cmdUtility = (CommandUtility)XmlUtils.Deserialize(typeof(CommandUtility), addCommand.Definition.SourceText);
                if (cmdUtility.MetadataType == TYPE_ENTITY_FAMILIES)
                {
                    // The true flag selects insert mode; otherwise the call matches the one in
                    // UpdateRecords.
                    Utility.InsertUpdateEntity(ref _logger, true, cmdUtility, ref addCommand, ref viewColumns, ref connection, ref transaction, ref records,
                        ref context, ref updater);
                }
                else if (cmdUtility.MetadataType == TYPE_RELATIONSHIP_FAMILIES)
                {
                    Utility.InsertUpdateRelationship(ref _logger, true, cmdUtility, ref addCommand, ref viewColumns, ref connection, ref transaction, ref records,
                        ref context, ref updater);
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, ex.Message + "\r\n" + ex.StackTrace);
                throw;
            }

            _logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Exiting InsertRecords");
        }

        public void SelectRecords(ref Command queryCommand, ref IList viewColumns, ref object connection,
            ref DataTable results, ref Context context)
        {
            _logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Entering SelectRecords");
            try
            {
                // The query command is passed through unparsed; unlike the write methods, no
                // CommandUtility is deserialized here.
                Utility.SelectRecords(ref _logger, ref queryCommand, ref viewColumns, ref connection, ref results, ref context);
            }
            catch (Exception ex)
            {
                _logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, ex.Message + "\r\n" + ex.StackTrace);
                throw;
            }

            _logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Exiting SelectRecords");
        }

        /// <summary>
        /// String-based overload; like the ConnectionDefinition form below, it answers true for
        /// every type.
        /// </summary>
        public bool SupportsDiscovery(ref string connstr, ref string type, ref Context context)
        {
            return true;
        }

        bool IAdapter.SupportsDiscovery(ref ConnectionDefinition connDefinition, ref string type, ref Context context)
        {
            return true;
        }

        public bool CanConnect(ref string connstr, ref Context context)
        {
            // Connection testing is left entirely to Utility, which receives the raw connection
            // string.
            return Utility.CanConnect(ref _logger, connstr);
        }

        bool IAdapter.CanConnect(ref ConnectionDefinition conn, ref Context context)
        {
            return Utility.CanConnect(ref _logger, conn.ConnectionText);
        }

        /// <summary>
        /// The transaction argument is not forwarded to Utility. Unlike the other record
        /// operations, an exception is logged and not rethrown, so the caller gets back whatever
        /// records and results Utility left before it failed.
        /// </summary>
        public void SelectRecordsForUpdate(ref Command qfeCommand, ref IList viewColumns, ref object connection, ref object transaction,
            ref DataRow[] records, ref DataTable results, ref Context context)
        {
            _logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Entering SelectRecordsForUpdate");
            try
            {
                Utility.SelectRecordsForUpdate(ref _logger, ref qfeCommand, ref viewColumns, ref connection, ref records, ref results, ref context);
            }
            catch (Exception ex)
            {
                _logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, ex.Message + "\r\n" + ex.StackTrace);
            }

            _logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Exiting SelectRecordsForUpdate");
        }

        public bool SupportsConnections(ref ConnectionDefinition connDefinition, ref Context context)
        {
            return true;
        }

        public object OpenConnection(ref ConnectionDefinition connDefinition, ref Context context)
        {
            // Resolves an application user from the connection text and returns it as the
            // connection handle; errors from GetUser are not caught here.
            return Utility.GetUser(ref _logger, connDefinition.ConnectionText);
        }

        /// <summary>
        /// Nothing is opened by OpenConnection beyond the user object, so there is nothing to
        /// release.
        /// </summary>
        public void CloseConnection(ref ConnectionDefinition connDef, ref object connection, ref Context context)
        {
        }

        public ArrayList GetAvailableObjects(ref string connstr, ref string type, ref Context context)
        {
            // Discovery goes straight to Utility with the raw connection string, the requested
            // type and the context.
            return Utility.GetAvailableMetadataObjects(ref _logger, connstr, type, context);
        }

        ArrayList IDiscovery.GetAvailableObjects(ref ConnectionDefinition connDefinition,
            ref string type, ref Context context)
        {
            return Utility.GetAvailableMetadataObjects(ref _logger, connDefinition.ConnectionText, type, context);
        }

        public DataSet GetObjectDefinition(ref ConnectionDefinition connDefinition, ref string name,
            ref string type, ref Context context)
        {
            // Builds a single object's definition through Utility from the connection text, name
            // and type.
            return Utility.GetMetadataObjectDefinition(ref _logger, connDefinition.ConnectionText, name, type, context);
        }

        public DataSet GetObjectDefinitions(ref ConnectionDefinition connDefinition,
            ref ArrayList names, ref ArrayList types, ref Context context)
        {
            return null;
        }

        /// <summary>
        /// Resolves the user again from the connection text instead of using the connection object.
        /// If that fails, the error is logged and null is returned, so later write, commit and
        /// rollback calls see a null transaction.
        /// </summary>
        public object StartTransaction(ref ConnectionDefinition connDef, ref object connection, ref Context context)
        {
            Updater updater = null;

            _logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Entering StartTransaction()");
            try
            {
                Beldavia.Core.Security.ApplicationUser.ApplicationUser user = Utility.GetUser(ref _logger, connDef.ConnectionText);
                updater = new Updater(user);
            }
            catch (Exception ex)
            {
                _logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, ex.Message + "\r\n" + ex.StackTrace);
                updater = null;
            }

            _logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Exiting StartTransaction()");
            return updater;
        }

        /// <summary>
        /// Applies the Updater's work through Update. A null transaction, for example after
        /// StartTransaction failed, does nothing and still logs the exit line.
        /// </summary>
        public void CommitTransaction(ref ConnectionDefinition connDef, ref object transaction, ref Dexterra.Server.MetaData.Context context)
        {
            Updater updater = null;
            _logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Entering CommitTransaction()");
            try
            {
                if (transaction != null)
                {
                    updater = (Updater)transaction;
                    updater.Update();
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, ex.Message + "\r\n" + ex.StackTrace);
                throw;
            }

            _logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Exiting CommitTransaction()");
        }

        /// <summary>
        /// Calls Undo on the Updater from StartTransaction. A null transaction is a no-op, and an
        /// Undo failure is logged and rethrown.
        /// </summary>
        public void RollbackTransaction(ref ConnectionDefinition connDef, ref object transaction, ref Context context)
        {
            Updater updater = null;

            _logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Entering RollbackTransaction()");
            try
            {
                if (transaction != null)
                {
                    updater = (Updater)transaction;
                    updater.Undo();
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLine(TraceLevel.Error, ADAPTER_NAME, ex.Message + "\r\n" + ex.StackTrace);
                throw;
            }
            _logger.WriteLine(TraceLevel.Verbose, ADAPTER_NAME, "Exiting RollbackTransaction()");
        }
        #endregion
    }
}
