/*
 * Configures Entity Framework migrations for DataContext, allowing automatic migrations even when
 * they lose data; Seed adds no rows.
 */
using System.Data.Entity.Migrations;

namespace EvvaTra.Domain.Migrations
{
    public class Configuration : DbMigrationsConfiguration<DataContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            AutomaticMigrationDataLossAllowed = true;
        }

        protected override void Seed(DataContext context)
        {
        }
    }
}
