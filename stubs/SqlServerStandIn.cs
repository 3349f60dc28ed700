// Stand-in for SQL Server: the model is kept as it was written for SQL Server (its datetime2
// columns), and the database is a SQLite file. EF gets SQL Server's provider manifest for the
// model, and SQLite's EF6 provider builds and runs every command with SQLite's own manifest.
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.SqlServer;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace Stubs
{
    public class SqlServerOnSQLiteProviderServices : DbProviderServices
    {
        private const string SqlServerToken = "2008";

        private static readonly DbProviderServices sqlite = (DbProviderServices)((System.IServiceProvider)SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));
        // Made at the first command: EF is still loading its configuration when this class is.
        private static readonly System.Lazy<DbProviderManifest> sqliteManifest = new System.Lazy<DbProviderManifest>(() => sqlite.GetProviderManifest(""));

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return SqlServerToken;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return SqlProviderServices.Instance.GetProviderManifest(SqlServerToken);
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return sqlite.CreateCommandDefinition(sqliteManifest.Value, commandTree);
        }
    }

    /// <summary>
    /// Named by App.config (entityFramework codeConfigurationType).
    /// </summary>
    public class SQLiteDbConfiguration : DbConfiguration
    {
        public SQLiteDbConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderServices("System.Data.SQLite", new SqlServerOnSQLiteProviderServices());
            // The netstandard SQLiteConnection reports no factory of its own.
            Loaded += (sender, e) => e.ReplaceService<IDbProviderFactoryResolver>((resolver, key) => new FactoryResolver(resolver));
        }

        private class FactoryResolver : IDbProviderFactoryResolver
        {
            private readonly IDbProviderFactoryResolver inner;

            public FactoryResolver(IDbProviderFactoryResolver inner)
            {
                this.inner = inner;
            }

            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                return connection is SQLiteConnection ? SQLiteFactory.Instance : inner.ResolveProviderFactory(connection);
            }
        }
    }
}
