/*
 * Builds the Entity Framework model of DataContext as an EDMX document without a database server
 * and checks its store schema: the table count, chosen columns, and the foreign key columns of
 * one-to-one links. A module initializer replaces EF's manifest token resolver before EF's
 * configuration loads, so building the model opens no connection. SqlServerModel.Tables reads the
 * SSDL part of any EDMX document. The second test uses it on the compressed model snapshots of the
 * First migration to compare the schema before and after it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations.Infrastructure;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using EvvaTra.Domain;
using EvvaTra.Domain.Migrations;
using Xunit;

namespace CalmeVia.Tests
{
    /// <summary>
    /// Builds the Entity Framework model of DataContext for SQL Server with no server: the
    /// provider manifest token is fixed here, so no connection is opened.
    /// </summary>
    public static class SqlServerModel
    {
        /// <summary>
        /// Answers "2008" for any connection and never touches it, so EF picks the SQL Server 2008
        /// provider manifest without asking a server.
        /// </summary>
        private class FixedManifestToken : IManifestTokenResolver
        {
            public string ResolveManifestToken(DbConnection connection) { return "2008"; }
        }

        // Entity Framework takes services only before its configuration is first used.
        [ModuleInitializer]
        internal static void FixManifestToken()
        {
            // The handler runs when EF's DbConfiguration loads. Registering it from a module
            // initializer puts it in place as the test assembly loads, before any test builds a
            // context. The factory ignores the original resolver and the key.
            DbConfiguration.Loaded += (s, e) => e.ReplaceService<IManifestTokenResolver>((r, k) => new FixedManifestToken());
        }

        /// <summary>
        /// Lazy builds the model once and shares the document between the tests that read Edmx.
        /// Lazy's default mode also makes the first build thread-safe.
        /// </summary>
        private static readonly Lazy<XDocument> edmx = new Lazy<XDocument>(() =>
        {
            // The SqlClient provider name here is what selects SQL Server. The connection string
            // itself is never opened, because the manifest token is fixed.
            var connectionStrings = new ConnectionStringSettingsCollection
            {
                new ConnectionStringSettings("SqlServerConStr", "Data Source=.;Initial Catalog=CalmeVia;Integrated Security=True", "System.Data.SqlClient")
            };
#pragma warning disable CS0618
            // This DbContextInfo constructor is marked obsolete, so CS0618 is silenced around just
            // this line.
            var info = new DbContextInfo(typeof(DataContext), connectionStrings);
#pragma warning restore CS0618
            var text = new StringBuilder();
            // EdmxWriter writes the context's model as EDMX XML into the buffer. The buffer is
            // parsed only after both the writer and the context are disposed, so the writer has
            // flushed by then.
            using (DbContext context = info.CreateInstance())
            using (XmlWriter writer = XmlWriter.Create(text))
                EdmxWriter.WriteEdmx(context, writer);
            return XDocument.Parse(text.ToString());
        });

        public static XDocument Edmx { get { return edmx.Value; } }

        /// <summary>
        /// Columns of every table of the store model, by table name.
        /// </summary>
        public static Dictionary<string, HashSet<string>> Tables(XDocument model)
        {
            // The SSDL namespace holds the store schema, which gives table and column names as the
            // database sees them.
            XNamespace ssdl = "http://schemas.microsoft.com/ado/2009/11/edm/ssdl";
            // Maps each store entity type name to the set of its column names.
            var types = model.Descendants(ssdl + "EntityType")
                .ToDictionary(t => t.Attribute("Name").Value, t => new HashSet<string>(t.Elements(ssdl + "Property").Select(p => p.Attribute("Name").Value)));
            // Each entity set maps its Table name to its type's columns. The EntityType attribute
            // is namespace-qualified, so only the last dotted segment is kept. Two sets with the
            // same table name would make ToDictionary throw.
            return model.Descendants(ssdl + "EntitySet")
                .ToDictionary(s => s.Attribute("Table").Value, s => types[s.Attribute("EntityType").Value.Split('.').Last()]);
        }
    }

    public class DomainModelTests
    {
        [Fact]
        public void DataContextModelBuildsForSqlServerWithTheTablesTheRawSqlNames()
        {
            var tables = SqlServerModel.Tables(SqlServerModel.Edmx);

            // Adding or removing an entity set changes this count.
            Assert.Equal(81, tables.Count);
            Assert.Contains("ShareName", tables["TblPrinters"]);
            Assert.Contains("Code", tables["TblUnits"]);
            Assert.Contains("ScreenMenuId", tables["TblScreenMenuCategories"]);
            Assert.Contains("ScreenMenuCategoryId", tables["TblScreenMenuItem"]);
            Assert.Contains("MenuItemPortionEligibleItemGroups", tables.Keys);
            // Exactly six tables are expected to start with TblJehez.
            Assert.Equal(6, tables.Keys.Count(t => t.StartsWith("TblJehez")));
            // The one-to-one links keep their foreign key columns where existing databases have them.
            Assert.Contains("Ticket_Id", tables["TblClients"]);
            // The foreign key sits on both sides of the Client–Ticket link, so the test checks
            // both tables.
            Assert.Contains("Client_Id", tables["TblTickets"]);
            Assert.Contains("Promotion_Id", tables["TblPromotionBxGxs"]);
            Assert.Contains("PrintJobMaping_Id", tables["TblEligibleItemGroups"]);
            Assert.Contains("TranMas_Id", tables["TblUsageReasons"]);
        }

        [Fact]
        public void FirstMigrationCarriesTheModelBeforeAndAfterTheBedsRename()
        {
            // The cast to IMigrationMetadata gives access to Source, the model snapshot before the
            // migration, and Target, the snapshot after it.
            var migration = (IMigrationMetadata)new First();
            // The two snapshots are compared on TblEntities: NumberOfBeads before and NumberOfBeds
            // after.
            var before = SqlServerModel.Tables(Decompress(migration.Source))["TblEntities"];
            var after = SqlServerModel.Tables(Decompress(migration.Target))["TblEntities"];

            Assert.Contains("NumberOfBeads", before);
            Assert.DoesNotContain("NumberOfBeds", before);
            Assert.Contains("NumberOfBeds", after);
        }

        // The form Entity Framework keeps model snapshots in: gzip, then base64.
        private static XDocument Decompress(string snapshot)
        {
            // Base64 is decoded first, then gzip is unpacked. The XML is loaded inside the using
            // block, before the stream is disposed.
            using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(snapshot)), CompressionMode.Decompress))
                return XDocument.Load(gzip);
        }
    }
}
