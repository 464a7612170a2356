/*
 * Gives the shop and test contexts a shared abstract DbContext base type.
 */
using Microsoft.EntityFrameworkCore;

namespace Sellerix.DAL.Repositories.Core.DbHelper;

public abstract class BaseEntityContext(DbContextOptions options) : DbContext(options);
