/*
 * Maps the application's models to database tables through Entity Framework Core, and tests reach
 * it through a service scope. Most sets are plain tables. Enrollview and assignmentdgreeview have
 * no table of their own: each is read from a fixed SQL join, so they can be queried but their rows
 * come from Enroll and assignmentdgree.
 */
using galvotro.Models;
using Microsoft.EntityFrameworkCore;

namespace galvotro.Data
{
    public class IssueDbContext : DbContext
    {
        public IssueDbContext(DbContextOptions<IssueDbContext> options) : base(options)
        {
        }

        public DbSet<Application> Applications { get; set; }
        public DbSet<ApplicationFile> ApplicationFiles { get; set; }
        public DbSet<Assignment> Assignment { get; set; }
        public DbSet<assignmentdgree> assignmentdgree { get; set; }
        public DbSet<assignmentdgreeview> assignmentdgreeview { get; set; }
        public DbSet<Course> Courses { get; set; }
        public DbSet<CourseAcceptance> CourseAcceptance { get; set; }
        public DbSet<Enroll> Enroll { get; set; }
        public DbSet<Enrollview> Enrollview { get; set; }
        public DbSet<Notification> Notifications { get; set; }
        public DbSet<Users> Users { get; set; }
        public DbSet<UserFavoriteTeacher> UserFavoriteTeachers { get; set; }
        public DbSet<Guardians> Guardians { get; set; }
        public DbSet<Issue> Issues { get; set; }
        public DbSet<classes> classes { get; set; }
        public DbSet<UserDocument> UserDocuments { get; set; }

        /// <summary>
        /// ToTable(null) stops a table being created for the entity, and ToSqlQuery makes every
        /// query on it start from the SELECT below. The AS aliases make the column names match the
        /// view's property names.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Read-only joins: one definition serves SQL Server and SQLite alike.
            modelBuilder.Entity<Enrollview>().ToTable((string?)null).ToSqlQuery(
                @"SELECT e.id, e.status, e.studentid, c.CourseTitle, c.DateFrom AS datefrom, c.TimeFrom AS timefrom,
                         c.createdby, c.CourseId, u.fullname, u.UserRole
                  FROM Enroll e
                  JOIN Courses c ON c.CourseId = e.courseid
                  JOIN Users u ON u.Id = e.studentid");

            // All joins are inner joins, so a solution row whose course, student or assignment row
            // is missing does not appear in the view.
            modelBuilder.Entity<assignmentdgreeview>().ToTable((string?)null).ToSqlQuery(
                @"SELECT s.selutionid, s.courseid, s.Assignmentfile, s.answerfiel, s.status, s.dgree, s.studantid,
                         c.CourseTitle, u.fullname, a.AssignmentTitle AS Assignmenttitle
                  FROM assignmentdgree s
                  JOIN Courses c ON c.CourseId = s.courseid
                  JOIN Users u ON u.Id = s.studantid
                  JOIN Assignment a ON a.AssignmentId = s.assignmentid");
        }
    }
}
