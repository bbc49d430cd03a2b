/*
 * Maps three example entities to the AUTHORS, BOOKS and CHAPTERS tables, each with a
 * database-generated key. Book shows both kinds of relation: Author is a reference held in the
 * book's own AUTHOR_ID column, and Chapters is a child list joined through the CHAPTERS table.
 */
using System.Collections.Generic;
using Minonex.ORM.Base;

namespace Minonex.ORM.Example
{
    [TableMap("AUTHORS")]
    public class Author
    {
        [ColumnMap("AUTHOR_ID", PrimaryKey = true, AutoIncrease = true)]
        public int AuthorId { get; set; }

        [ColumnMap("NAME")]
        public string Name { get; set; }
    }

    [TableMap("BOOKS")]
    public class Book
    {
        [ColumnMap("BOOK_ID", PrimaryKey = true, AutoIncrease = true)]
        public int BookId { get; set; }

        [ColumnMap("TITLE")]
        public string Title { get; set; }

        [ColumnMap("PRICE")]
        public decimal Price { get; set; }

        [ColumnMap("AUTHOR_ID")]
        public Author Author { get; set; }

        /// <summary>
        /// On a List property the column name refers to the child table, so BOOK_ID here names
        /// CHAPTERS.BOOK_ID, not the book's own key column.
        /// </summary>
        [ColumnMap("BOOK_ID")]
        public List<Chapter> Chapters { get; set; }
    }

    [TableMap("CHAPTERS")]
    public class Chapter
    {
        [ColumnMap("CHAPTER_ID", PrimaryKey = true, AutoIncrease = true)]
        public int ChapterId { get; set; }

        [ColumnMap("BOOK_ID")]
        public int BookId { get; set; }

        [ColumnMap("TITLE")]
        public string Title { get; set; }
    }
}
