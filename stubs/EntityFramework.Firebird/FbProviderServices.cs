// Stand-in for the EntityFramework.Firebird package (the EF6 provider for Firebird, not served
// here), written from the EF6 provider API: provider services and manifest for Firebird 3, SQL
// generation for the command trees of this program's queries and SaveChanges, and the
// connection factory that lets a context be built from a Firebird connection string.
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using FirebirdSql.Data.FirebirdClient;

namespace EntityFramework.Firebird
{
    public class FbProviderServices : DbProviderServices
    {
        public const string ProviderInvariantName = "FirebirdSql.Data.FirebirdClient";

        public static readonly FbProviderServices Instance = new FbProviderServices();

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new FbCommand();
            command.CommandText = SqlGenerator.Generate(commandTree, command.Parameters);
            return CreateCommandDefinition(command);
        }

        /// <summary>
        /// FbCommand is not cloneable, so each command is copied by hand.
        /// </summary>
        protected override DbCommand CloneDbCommand(DbCommand fromDbCommand)
        {
            var from = (FbCommand)fromDbCommand;
            var command = new FbCommand(from.CommandText);
            foreach (FbParameter parameter in from.Parameters)
            {
                command.Parameters.Add(new FbParameter(parameter.ParameterName, parameter.FbDbType)
                {
                    Value = parameter.Value,
                    Direction = parameter.Direction,
                    IsNullable = parameter.IsNullable
                });
            }
            return command;
        }

        /// <summary>
        /// Only Firebird 3 is described, so the token is fixed and no connection is opened for it.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return FbProviderManifest.Token;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new FbProviderManifest();
        }

        /// <summary>
        /// The database exists when a connection to it opens.
        /// </summary>
        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            try
            {
                connection.Open();
                return true;
            }
            catch (FbException)
            {
                return false;
            }
            finally
            {
                connection.Close();
            }
        }
    }

    public class FbConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateConnection(string nameOrConnectionString)
        {
            return new FbConnection(nameOrConnectionString);
        }
    }
}
