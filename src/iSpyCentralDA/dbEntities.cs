/*
 * Entity Framework Core context over an SQLite database. It is opened with the connection string
 * each instance is given and exposes one set per entity. Helper members accept the older call
 * shapes and pass them to their Entity Framework Core counterparts: DeleteObject, SaveChanges with
 * options, ExecuteStoreCommand, AddObject.
 */
using System.Data.Common;
using System.Data.Objects;
using Microsoft.EntityFrameworkCore;

namespace iSpyCentralDA
{
    /// <summary>
    /// The site's model: the tables of App_Data/db.sdf (an SQLite file) through Entity Framework Core.
    /// </summary>
    public class dbEntities : DbContext
    {
        /// <summary>
        /// Static, so the native SQLite provider is registered by the first context built in the
        /// process and skipped afterwards.
        /// </summary>
        private static bool _providerSet;
        private readonly string _connStr;

        public dbEntities(string connStr)
        {
            if (!_providerSet)
            {
                SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3());
                _providerSet = true;
            }
            _connStr = connStr;
        }

        public DbSet<User> Users { get; set; }
        public DbSet<Access> Accesses { get; set; }
        public DbSet<ObjectList> ObjectLists { get; set; }
        public DbSet<Content> Contents { get; set; }
        public DbSet<APIAccess> APIAccesses { get; set; }
        public DbSet<APIPermission> APIPermissions { get; set; }

        public DbConnection Connection
        {
            get { return Database.GetDbConnection(); }
        }

        public void DeleteObject(object entity)
        {
            Remove(entity);
        }

        /// <summary>
        /// The options are ignored; all pending changes are saved and the count of written entries
        /// is returned.
        /// </summary>
        public int SaveChanges(SaveOptions options)
        {
            return SaveChanges();
        }

        public int ExecuteStoreCommand(string commandText, params object[] parameters)
        {
            // Placeholders such as {0} in the text are bound to the matching parameters, and the
            // result is the affected row count.
            return Database.ExecuteSqlRaw(commandText, parameters);
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite(_connStr);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<User>().HasKey(p => p.UserID);
            // Links Access.User through FromUserID, so the User is the granting account rather
            // than the one in UserID.
            modelBuilder.Entity<Access>().HasOne(p => p.User).WithMany().HasForeignKey(p => p.FromUserID);
            modelBuilder.Entity<ObjectList>().Property(p => p.ObjectList1).HasColumnName("ObjectList");
            modelBuilder.Entity<Content>().Property(p => p.Content1).HasColumnName("Content");
            // The table names are given explicitly; APIAccess uses the singular name, unlike its
            // set's name.
            modelBuilder.Entity<APIAccess>().ToTable("APIAccess");
            modelBuilder.Entity<APIPermission>().ToTable("APIPermissions");
        }
    }

    public static class ObjectSetExtensions
    {
        public static void AddObject<T>(this DbSet<T> set, T entity) where T : class
        {
            set.Add(entity);
        }

        public static void DeleteObject<T>(this DbSet<T> set, T entity) where T : class
        {
            set.Remove(entity);
        }
    }
}
