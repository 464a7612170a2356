/*
 * Reads settings from the command line, registers a PostgreSQL-backed ShopContext through
 * AddNpgSqlDbContext under the name Shop, and resolves it. It then creates the schema if it is
 * absent, adds one product named by the Product setting, saves it and prints every stored product.
 */
#:package Microsoft.Extensions.Configuration.CommandLine@10.0.4
#:project ../src/Sellerix.DAL.Extensions
#:property PublishAot=false
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Sellerix.DAL.Extensions;
using Sellerix.DAL.Repositories.Core.DbHelper;

var configuration = new ConfigurationBuilder().AddCommandLine(args).Build();
var context = new ServiceCollection().AddNpgSqlDbContext<ShopContext>(configuration, "Shop")
    .BuildServiceProvider().GetRequiredService<ShopContext>();

context.Database.EnsureCreated();
// An Id of 0 counts as unset, so the database assigns the key.
context.Products.Add(new Product(0, configuration["Product"]!));
context.SaveChanges();

foreach (var product in context.Products)
{
    Console.WriteLine($"{product.Id} {product.Name}");
}

record Product(int Id, string Name);

class ShopContext(DbContextOptions<ShopContext> options) : BaseEntityContext(options)
{
    public DbSet<Product> Products => Set<Product>();
}
