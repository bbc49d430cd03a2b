/*
 * Runs one round trip against the "default" configured database. It recreates the tables, inserts
 * an author and a book with three chapters, reads the book back with its relations and runs a
 * parameterized price query. It then updates one column, deletes the book with its children and
 * prints each result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Minonex.Data;
using Minonex.ORM.Base;
using Minonex.ORM.Service;

namespace Minonex.ORM.Example
{
    /// <summary>
    /// Stores a book with its chapters and author on MariaDB, reads, queries, updates and deletes it.
    /// Usage: Minonex.ORM.Example.exe [minimum price for the query, default 10]
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // Parsed with the invariant culture, so "12.5" means twelve and a half on any machine;
            // input that does not parse throws a FormatException. With no argument the minimum is
            // 10.
            decimal minimum = args.Length > 0 ? decimal.Parse(args[0], CultureInfo.InvariantCulture) : 10m;
            // Drops and recreates all three tables, so each run starts with empty tables.
            CreateTables();

            PersistenceManager<Author> authors = PersistenceManagerFactory.Instance.Create<Author>();
            PersistenceManager<Book> books = PersistenceManagerFactory.Instance.Create<Book>();

            Author author = new Author();
            author.Name = "Ada";
            // The author is stored first so that its row exists before the book's AUTHOR_ID column
            // refers to it.
            authors.PersistNew(author);

            Book book = new Book();
            book.Title = "Persistence";
            book.Price = 25.50m;
            book.Author = author;
            book.Chapters = new List<Chapter>();
            foreach (string title in new string[] { "Mapping", "Generating", "Querying" })
            {
                Chapter chapter = new Chapter();
                chapter.Title = title;
                book.Chapters.Add(chapter);
            }
            // The chapters carry only titles; their BookId is never set here, and IncludeChildren
            // passes the list to the book's manager along with the book.
            books.PersistNew(book, PersistOptions.IncludeChildren);
            Console.WriteLine("inserted book {0} with {1} chapters", book.BookId, book.Chapters.Count);

            // FindByPrimaryKey fills the instance it is given, so a fresh Book carrying only the
            // key serves as the lookup argument.
            Book found = new Book();
            found.BookId = book.BookId;
            books.IgnoreCache = true;
            books.FindByPrimaryKey(found, PersistOptions.Full);
            Console.WriteLine("found \"{0}\" by {1}, chapters: {2}", found.Title, found.Author.Name, found.Chapters.Count);

            QueryParameterCollection qpc = new QueryParameterCollection();
            // The parameter name must match the @minimum placeholder, because the filter text is
            // placed verbatim after WHERE.
            qpc.Add("@minimum", minimum, DbType.Decimal);
            // With the default minimum of 10, the single stored book at 25.50 matches and the
            // count is 1; an argument of 30 gives 0.
            EntityList<Book> expensive = books.QueryObjects("PRICE >= @minimum", qpc);
            Console.WriteLine("books priced from {0}: {1}", minimum.ToString(CultureInfo.InvariantCulture), expensive.Count);
            foreach (Book b in expensive)
                Console.WriteLine("  {0} {1}", b.Title, b.Price.ToString(CultureInfo.InvariantCulture));

            found.Price = 19.90m;
            // Properties are listed by property name ("Price"), not by column name.
            books.Persist(found, new string[] { "Price" });
            books.FindByPrimaryKey(found);
            Console.WriteLine("new price: {0}", found.Price.ToString(CultureInfo.InvariantCulture));

            books.Delete(found, PersistOptions.IncludeChildren);
            // A null filter adds no WHERE clause, so each count covers its whole table.
            Console.WriteLine("after delete: {0} books, {1} chapters", books.QueryObjectCount(null, null),
                books.GetPersistenceManager<Chapter>().QueryObjectCount(null, null));
        }

        private static void CreateTables()
        {
            // Reads the "default" entry of the dbproperty section; if that entry is missing, a
            // MinonexException is thrown here.
            DataAccess dao = DataAccessFactory.CreateDataAccess(ApplicationConfiguration.DefaultDatabaseProperty);
            dao.Open();
            dao.ExecuteNonQuery(CommandType.Text,
                "DROP TABLE IF EXISTS CHAPTERS, BOOKS, AUTHORS;" +
                "CREATE TABLE AUTHORS (AUTHOR_ID INT AUTO_INCREMENT PRIMARY KEY, NAME VARCHAR(100));" +
                "CREATE TABLE BOOKS (BOOK_ID INT AUTO_INCREMENT PRIMARY KEY, TITLE VARCHAR(100), PRICE DECIMAL(10,2), AUTHOR_ID INT);" +
                "CREATE TABLE CHAPTERS (CHAPTER_ID INT AUTO_INCREMENT PRIMARY KEY, BOOK_ID INT, TITLE VARCHAR(100));", null);
            dao.Close();
        }
    }
}
