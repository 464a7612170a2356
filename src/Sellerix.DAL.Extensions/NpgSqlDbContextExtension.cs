/*
 * Registers an Entity Framework Core context of type T for PostgreSQL through Npgsql. The
 * configuration overload looks up a named connection string and forwards it to the string
 * overload. That overload registers the context and then runs an optional callback on the same
 * collection. The options delegate it registers calls the builder extension, which sets the
 * migrations assembly, retry policy and history table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;
using Sellerix.DAL.Repositories.Core.DbHelper;

namespace Sellerix.DAL.Extensions;

public static class NpgSqlDbContextExtension
{
    public const string MigrationHistoryName = "__EFMigrationsHistory";
    public const string MigrationHistorySchema = "dbo";

    public static IServiceCollection AddNpgSqlDbContext<T>(this IServiceCollection services,
        IConfiguration configuration, string connectionName,
        Action<IServiceCollection>? postInitializeAction = null,
        string migrationHistoryName = MigrationHistoryName,
        string migrationHistorySchema = MigrationHistorySchema) where T : BaseEntityContext
    {
        // The null-forgiving operator only silences the compiler, so a missing connection name
        // passes null on into the options delegate.
        services.AddNpgSqlDbContext<T>(configuration.GetConnectionString(connectionName)!, postInitializeAction,
            migrationHistoryName, migrationHistorySchema);

        return services;
    }

    public static IServiceCollection AddNpgSqlDbContext<T>(this IServiceCollection services,
        string connectionString, Action<IServiceCollection>? postInitializeAction = null,
        string migrationHistoryName = MigrationHistoryName,
        string migrationHistorySchema = MigrationHistorySchema) where T : BaseEntityContext
    {
        services.AddDbContext<T>(options =>
        {
            options.UseNpgsqlWithEfCore<T>(connectionString, migrationHistoryName, migrationHistorySchema);
        });

        // Runs after AddDbContext, so the callback sees the context registration already in place.
        postInitializeAction?.Invoke(services);

        return services;
    }

    public static DbContextOptionsBuilder UseNpgsqlWithEfCore<T>(this DbContextOptionsBuilder options,
        string connectionString,
        string migrationHistoryName = MigrationHistoryName,
        string migrationHistorySchema = MigrationHistorySchema) where T : BaseEntityContext
    {
        return options.UseNpgsql(connectionString, npgSqlOptions =>
        {
            // Migrations are looked up in the assembly that defines T, not the assembly that calls
            // this method.
            npgSqlOptions.MigrationsAssembly(typeof(T).Assembly.GetName().Name);

            // Allows up to 15 retries, with delays capped at 30 seconds; null adds no error codes
            // beyond the provider's default transient set.
            npgSqlOptions.EnableRetryOnFailure(maxRetryCount: 15,
                maxRetryDelay: TimeSpan.FromSeconds(30), errorCodesToAdd: null);

            npgSqlOptions.MigrationsHistoryTable(migrationHistoryName, migrationHistorySchema);
        });
    }
}
