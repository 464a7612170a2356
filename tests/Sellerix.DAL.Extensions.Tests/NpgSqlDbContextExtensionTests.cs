/*
 * Tests the Npgsql context helpers with a minimal TestContext. The first test needs a live local
 * PostgreSQL server, while the other two only read back the relational options the helpers build.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Sellerix.DAL.Repositories.Core.DbHelper;
using Xunit;

namespace Sellerix.DAL.Extensions.Tests;

public class TestContext(DbContextOptions<TestContext> options) : BaseEntityContext(options);

public class NpgSqlDbContextExtensionTests
{
    [Fact]
    public void AddNpgSqlDbContextFromConfigurationMigrates()
    {
        // This key is paired with the name Test that is passed to the helper below.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection([new("ConnectionStrings:Test",
            "Host=localhost;Username=postgres;Password=postgres;Database=sellerix_tests")]).Build();
        var database = new ServiceCollection().AddNpgSqlDbContext<TestContext>(configuration, "Test")
            .BuildServiceProvider().GetRequiredService<TestContext>().Database;

        // The database is dropped first so that the history table checked below comes from this
        // run.
        database.EnsureDeleted();
        database.Migrate();

        // TABLE is PostgreSQL shorthand for SELECT * FROM, so this throws unless dbo holds the
        // history table.
        database.ExecuteSqlRaw("TABLE dbo.\"__EFMigrationsHistory\"");
    }

    [Fact]
    public void AddNpgSqlDbContextSetsHistoryTableAndHandsOnServices()
    {
        var services = new ServiceCollection();
        IServiceCollection? received = null;

        // The callback records the collection it is given, and the last two arguments are the
        // expected history table name and schema.
        var extension = RelationalOptionsExtension.Extract(services.AddNpgSqlDbContext<TestContext>("Host=localhost",
            s => received = s, "History", "audit").BuildServiceProvider().GetRequiredService<DbContextOptions<TestContext>>());

        Assert.Same(services, received);
        Assert.Equal(("History", "audit"), (extension.MigrationsHistoryTableName, extension.MigrationsHistoryTableSchema));
    }

    [Fact]
    public void UseNpgsqlWithEfCoreSetsDefaults()
    {
        var extension = RelationalOptionsExtension.Extract(
            new DbContextOptionsBuilder().UseNpgsqlWithEfCore<TestContext>("Host=localhost").Options);

        Assert.NotNull(extension.ExecutionStrategyFactory);
        // The expected assembly is the one holding TestContext.
        Assert.Equal(("Sellerix.DAL.Extensions.Tests", "__EFMigrationsHistory", "dbo"),
            (extension.MigrationsAssembly, extension.MigrationsHistoryTableName, extension.MigrationsHistoryTableSchema));
    }
}
