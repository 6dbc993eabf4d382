/*
 * Concrete Entity Framework context that adds a raw SQL helper and save overrides that reshape
 * errors. The SQL helper reads every result set into memory. On save, validation failures become
 * one Exception whose message joins all validation messages with commas. Any other failure is
 * replaced by its inner exception, or by that one's inner exception when present.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Validation;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GovernMetadata.Model
{
    public class GovernMetadataContainer : GovernMetadataModelContainer
    {
        public GovernMetadataContainer() : base() { }

        public GovernMetadataContainer(string connectionString) : base(connectionString) { }

        public GovernMetadataContainer(DbConnection connection) : base(connection) { }

        /// <summary>
        /// Returns one inner list per result set, in the order the command produces them.
        /// Parameters must be parameter objects of the connection's provider.
        /// </summary>
        public List<List<IDataRecord>> ExecuteSqlQueryCommand(string sql, CommandType type,
                params object[] parameters)
        {
            var Cmd = Database.Connection.CreateCommand();
            Cmd.Parameters.AddRange(parameters);
            Cmd.CommandText = sql;
            Cmd.CommandType = type;
            // The value is in seconds, so five minutes.
            Cmd.CommandTimeout = 300;


            // The connection is opened only if needed, but it is closed below in either case, so a
            // caller's open connection ends up closed.
            if (Cmd.Connection.State != ConnectionState.Open)
                Cmd.Connection.Open();

            var result = new List<List<IDataRecord>>();

            // The do/while reads the first result set before NextResult moves on, so a command
            // with one set yields a list holding one list.
            using (var reader = Cmd.ExecuteReader())
                do
                {
                    result.Add(reader.OfType<IDataRecord>().ToList());
                }
                while (reader.NextResult());

            Cmd.Connection.Close();

            return result;
        }

        public override int SaveChanges()
        {
            try
            {
                return base.SaveChanges();
            }
            catch (DbEntityValidationException e)
            {
                // Retrieve the error messages as a list of strings.
                var errorMessages = e.EntityValidationErrors
                    .SelectMany(x => x.ValidationErrors)
                    .Select(x => x.ErrorMessage);

                // Join the list to a single string.
                var fullErrorMessage = errorMessages.Aggregate((a, b) => a + ", " + b);

                // The original exception is kept as InnerException. The catch below does not see
                // this throw, since sibling catch blocks never handle each other's exceptions.
                throw new Exception(fullErrorMessage, e);
            }
            catch (Exception ex)
            {
                // For a DbUpdateException, two levels down is usually the provider's own database
                // exception.
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                        throw ex.InnerException.InnerException;

                    throw ex.InnerException;
                }

                throw;
            }
        }

        /// <summary>
        /// Async counterpart of SaveChanges, with the same error reshaping.
        /// </summary>
        public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken)
        {
            try
            {   
                return await base.SaveChangesAsync(cancellationToken);
            }
            catch (DbEntityValidationException ex)
            {
                // Retrieve the error messages as a list of strings.
                var errorMessages = ex.EntityValidationErrors
                        .SelectMany(x => x.ValidationErrors)
                        .Select(x => x.ErrorMessage);

                // Join the list to a single string.
                var fullErrorMessage = errorMessages.Aggregate((a, b) => a + ", " + b);

                throw new Exception(fullErrorMessage, ex);
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.InnerException != null)
                        throw ex.InnerException.InnerException;

                    throw ex.InnerException;
                }

                throw;
            }
        }
    }
}
