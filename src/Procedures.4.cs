/*
 * Reads and writes routing configuration in SQL Server and reports results as JSON. The create
 * methods insert one tblMessagePurposeConfiguration row plus its tblSend rows in a single
 * transaction, linking each send through the new row's identity. The query methods assemble each
 * configuration with its procedures, sends and logs. Each method returns a serialized
 * ApiReturnModel whose status stays "200" even on error, where only an "ERROR: " prefix in message
 * signals the failure.
 */
using CargoWise.eHub.Adapter;
using Library.Models;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;

namespace Library
{
    public static partial class Procedures
    {
        /// <summary>
        /// Inserts a configuration from JSON unless one with the same RecipientId and
        /// MessagePurpose already exists. An existing match inserts nothing and still reports
        /// Success.
        /// </summary>
        public static string CreateMessagesConfig(Serilog.Core.Logger log, string userinput, string conn)
        {
            ApiReturnModel retVal = new ApiReturnModel()
            {
                message = "Success",
                status = "200",
            };
            try
            {
                using (IDbConnection connection = new SqlConnection(conn))
                {
                    var sqlQuery = string.Empty;
                    var thisItems = JsonConvert.DeserializeObject<APIRecipientIntegrationModel>(userinput);
                    // The configuration is flattened into column/value pairs once for the insert
                    // below.
                    var thisValues = Helper.ConvertToDictionary<tblMessagePurposeConfiguration>(thisItems.msgpurpose, true);
                    // The existence check runs before connection.Open and matches on the
                    // Lower(...) column keys. A null RecipientId or MessagePurpose is compared as
                    // an empty string.
                    var result = Extensions.IsRecordFoundAsync("tblMessagePurposeConfiguration", new Dictionary<string, string>()
                        {
                            {"Lower(RecipientId)",  thisItems.msgpurpose.RecipientId ?? ""},
                            {"Lower(MessagePurpose)",  thisItems.msgpurpose.MessagePurpose ?? ""},
                        }, connection).Result;
                    if (!result.Item1)
                    {
                        connection.Open();
                        using IDbTransaction transaction = connection.BeginTransaction();
                        // GenerateInsert leaves out the id column so the database assigns it.
                        // Appending SELECT SCOPE_IDENTITY() in the same batch returns that new id.
                        sqlQuery = Extensions.GenerateInsert("tblMessagePurposeConfiguration", thisValues, new List<string>() { "id" }, false);
                        var msgId = Convert.ToInt32(SQLHelper.SqlMapper.ExecuteScalar(connection, $"{sqlQuery};SELECT SCOPE_IDENTITY();", transaction: transaction));
                        foreach (var item in thisItems.sends)
                        {
                            // Each send is linked to the new configuration's id before its own
                            // insert in the same transaction.
                            item.msgpurpose_id = msgId;
                            thisValues = Helper.ConvertToDictionary<tblSend>(item, true);
                            sqlQuery = Extensions.GenerateInsert("tblSend", thisValues, new List<string>() { "id" }, false);
                            var sendId = Convert.ToInt32(SQLHelper.SqlMapper.ExecuteScalar(connection, $"{sqlQuery};SELECT SCOPE_IDENTITY();", transaction: transaction));
                        }
                        // Commit happens only after every insert has succeeded. An exception skips
                        // it, and disposing the uncommitted transaction rolls all inserts back.
                        transaction.Commit();
                    }
                }
            }
            catch (Exception e)
            {

                log.Error(e.Message);
                retVal.message = "ERROR: " + e.Message;
                // Errors keep status "200", so callers must check the message prefix.
                retVal.status = "200";
            }
            return JsonConvert.SerializeObject(retVal);
        }

        ///Zalveria
        public static string CreateMessagesConfigZalveria(Serilog.Core.Logger log, string userinput, string conn)
        {
            // Same steps as CreateMessagesConfig: existence check, then a transactional insert of
            // the configuration and its sends.
            ApiReturnModel retVal = new ApiReturnModel()
            {
                message = "Success",
                status = "200",
            };
            try
            {
                using (IDbConnection connection = new SqlConnection(conn))
                {
                    var sqlQuery = string.Empty;
                    var thisItems = JsonConvert.DeserializeObject<APIRecipientIntegrationModel>(userinput);
                    var thisValues = Helper.ConvertToDictionary<tblMessagePurposeConfiguration>(thisItems.msgpurpose, true);
                    var result = Extensions.IsRecordFoundAsync("tblMessagePurposeConfiguration", new Dictionary<string, string>()
                        {
                            {"Lower(RecipientId)",  thisItems.msgpurpose.RecipientId ?? ""},
                            {"Lower(MessagePurpose)",  thisItems.msgpurpose.MessagePurpose ?? ""},
                        }, connection).Result;
                    if (!result.Item1)
                    {
                        connection.Open();
                        using IDbTransaction transaction = connection.BeginTransaction();
                        sqlQuery = Extensions.GenerateInsert("tblMessagePurposeConfiguration", thisValues, new List<string>() { "id" }, false);
                        var msgId = Convert.ToInt32(SQLHelper.SqlMapper.ExecuteScalar(connection, $"{sqlQuery};SELECT SCOPE_IDENTITY();", transaction: transaction));
                        foreach (var item in thisItems.sends)
                        {
                            item.msgpurpose_id = msgId;
                            thisValues = Helper.ConvertToDictionary<tblSend>(item, true);
                            sqlQuery = Extensions.GenerateInsert("tblSend", thisValues, new List<string>() { "id" }, false);
                            var sendId = Convert.ToInt32(SQLHelper.SqlMapper.ExecuteScalar(connection, $"{sqlQuery};SELECT SCOPE_IDENTITY();", transaction: transaction));
                        }
                        transaction.Commit();
                    }
                }
            }
            catch (Exception e)
            {

                log.Error(e.Message);
                retVal.message = "ERROR: " + e.Message;
                retVal.status = "200";
            }
            return JsonConvert.SerializeObject(retVal);
        }
        /// <summary>
        /// Loads every configuration whose IntegrationType text equals a name in the
        /// IntegrationType enum, one query per enum value, so rows with other values are never
        /// returned. Each entry gets its procedures, sends and logs, and the list is stored in data
        /// as a JSON string inside the outer JSON.
        /// </summary>
        public static string getIntegrationMessagesConfig(Serilog.Core.Logger log, string conn)
        {
            ApiReturnModel retVal = new ApiReturnModel()
            {
                message = "Success",
                status = "200",
            };
            List<APIRecipientIntegrationModel> res = new List<APIRecipientIntegrationModel>();
            try
            {
                using (IDbConnection connection = new SqlConnection(conn))
                {
                    foreach (IntegrationType item in Enum.GetValues(typeof(IntegrationType)))
                    {
                        // The enum value is interpolated into the query by its name.
                        string queryString = $"SELECT * FROM [dbo].[tblMessagePurposeConfiguration] WHERE IntegrationType = '{item}'";
                        List<tblMessagePurposeConfiguration> lstMessagePurpose = SQLHelper.SqlMapper.Query<tblMessagePurposeConfiguration>(connection, queryString).ToList();
                        foreach (var itemMessagePurpose in lstMessagePurpose)
                        {
                            APIRecipientIntegrationModel model = new APIRecipientIntegrationModel();
                            model.msgpurpose = itemMessagePurpose;
                            queryString = Extensions.GenerateSelect(new tblProcedure(), null, true);
                            // Procedures are matched by the configuration's ProcedureId; sends and
                            // logs by msgpurpose_id equal to its Id.
                            model.procedures = SQLHelper.SqlMapper.Query<tblProcedure>(connection, queryString + $" WHERE id = {itemMessagePurpose.ProcedureId}").ToList();
                            queryString = Extensions.GenerateSelect(new tblSend(), null, true);
                            model.sends = SQLHelper.SqlMapper.Query<tblSend>(connection, queryString + $" WHERE msgpurpose_id = {itemMessagePurpose.Id}").ToList();
                            queryString = Extensions.GenerateSelect(new tblLogs(), null, true);
                            model.logs = SQLHelper.SqlMapper.Query<tblLogs>(connection, queryString + $" WHERE msgpurpose_id = {itemMessagePurpose.Id}").ToList();
                            res.Add(model);
                        }
                    }

                    retVal.data = JsonConvert.SerializeObject(res);
                    log.Information($"Database connection success. {res.Count}");
                }
            }
            catch (Exception e)
            {

                log.Error(e.Message);
                retVal.message = "ERROR: " + e.Message;
                retVal.status = "200";
            }
            return JsonConvert.SerializeObject(retVal);
        }

        /// <summary>
        /// Returns the configuration rows with the given id, built the same way, with the id bound
        /// as a query parameter.
        /// </summary>
        public static string getIntegrationMessagesConfigByID(Serilog.Core.Logger log, string userinput, string conn)
        {
            ApiReturnModel retVal = new ApiReturnModel()
            {
                message = "Success",
                status = "200",
            };
            List<APIRecipientIntegrationModel> res = new List<APIRecipientIntegrationModel>();
            try
            {
                var thisItem = JsonConvert.DeserializeObject<APIUserRequestModel>(userinput);
                using (IDbConnection connection = new SqlConnection(conn))
                {
                    string queryString = "SELECT * FROM [dbo].[tblMessagePurposeConfiguration] WHERE id = @id";
                    List<tblMessagePurposeConfiguration> lstMessagePurpose = SQLHelper.SqlMapper.Query<tblMessagePurposeConfiguration>(connection, queryString, new { id = thisItem.id }).ToList();
                    foreach (var itemMessagePurpose in lstMessagePurpose)
                    {
                        APIRecipientIntegrationModel model = new APIRecipientIntegrationModel();
                        model.msgpurpose = itemMessagePurpose;
                        queryString = Extensions.GenerateSelect(new tblProcedure(), null, true);
                        model.procedures = SQLHelper.SqlMapper.Query<tblProcedure>(connection, queryString + $" WHERE id = {itemMessagePurpose.ProcedureId}").ToList();
                        queryString = Extensions.GenerateSelect(new tblSend(), null, true);
                        model.sends = SQLHelper.SqlMapper.Query<tblSend>(connection, queryString + $" WHERE msgpurpose_id = {itemMessagePurpose.Id}").ToList();
                        queryString = Extensions.GenerateSelect(new tblLogs(), null, true);
                        model.logs = SQLHelper.SqlMapper.Query<tblLogs>(connection, queryString + $" WHERE msgpurpose_id = {itemMessagePurpose.Id}").ToList();
                        res.Add(model);
                    }

                    retVal.data = JsonConvert.SerializeObject(res);
                    log.Information($"Database connection success. {res.Count}");
                }
            }
            catch (Exception e)
            {

                log.Error(e.Message);
                retVal.message = "ERROR: " + e.Message;
                retVal.status = "200";
            }
            return JsonConvert.SerializeObject(retVal);
        }

        /// <summary>
        /// Returns the content of the log file referenced by the tblLogs row with the given id,
        /// JSON-encoded as a string in data. A missing row or missing file leaves data unset while
        /// still reporting Success.
        /// </summary>
        public static string getIntegrationMessagesLogsByID(Serilog.Core.Logger log, string userinput, string conn)
        {
            ApiReturnModel retVal = new ApiReturnModel()
            {
                message = "Success",
                status = "200",
            };
            List<APIRecipientIntegrationModel> res = new List<APIRecipientIntegrationModel>();
            try
            {
                var thisItem = JsonConvert.DeserializeObject<APIUserRequestModel>(userinput);
                using (IDbConnection connection = new SqlConnection(conn))
                {
                    tblLogs log1 = new tblLogs();
                    string queryString = Extensions.GenerateSelect(new tblLogs(), null, true);
                    log1 = SQLHelper.SqlMapper.QueryFirstOrDefault<tblLogs>(connection, queryString + " WHERE id = @id", new { id = thisItem.id });
                    if (log1 != null)
                    {
                        // logfile is read as a local path, and the whole file is loaded into
                        // memory.
                        if (File.Exists(log1.logfile))
                            retVal.data = JsonConvert.SerializeObject(File.ReadAllText(log1.logfile));
                    }
                }
            }
            catch (Exception e)
            {

                log.Error(e.Message);
                retVal.message = "ERROR: " + e.Message;
                retVal.status = "200";
            }
            return JsonConvert.SerializeObject(retVal);
        }
    }
}
