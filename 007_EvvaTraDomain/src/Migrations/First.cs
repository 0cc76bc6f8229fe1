using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace EvvaTra.Domain.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class First : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(First));

        string IMigrationMetadata.Id
        {
            get { return "202012142030129_First"; }
        }

        string IMigrationMetadata.Source
        {
            get { return Resources.GetString("Source"); }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
            AddColumn("dbo.TblEntities", "NumberOfBeds", c => c.Int(nullable: false));
            DropColumn("dbo.TblEntities", "NumberOfBeads");
        }

        public override void Down()
        {
            AddColumn("dbo.TblEntities", "NumberOfBeads", c => c.Int(nullable: false));
            DropColumn("dbo.TblEntities", "NumberOfBeds");
        }
    }
}
