/*
 * Genre reads and writes go through a new ApplicationDbContext per call, and each context is
 * disposed when the call returns. Lists are materialized before that disposal, and edits replace
 * the whole row. Deletion finds the genre in a separate context and attaches it to the current
 * one.
 */
using MusicCatalog.Models;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.ServiceModel;

namespace RestService
{
    public class GenreService : IGenreService
    {
        public IEnumerable<Genre> GetAllGenres()
        {
            using (var ctx = new ApplicationDbContext())
            {
                // Materializing with ToList keeps the result usable after the context below is
                // disposed.
                var genres = ctx.Genres.ToList();
                return genres;
            }
        }

        public Genre FindGenreById(int id)
        {
            using (var ctx = new ApplicationDbContext())
            {
                var genre = ctx.Genres.FirstOrDefault(g => g.Id == id);
                return genre;
            }
        }

        public void AddGenre(Genre genre)
        {
            using (var ctx = new ApplicationDbContext())
            {
                ctx.Genres.Add(genre);
                ctx.SaveChanges();
            }
        }

        public void EditGenre(Genre genre)
        {
            using (var ctx = new ApplicationDbContext())
            {
                // The incoming genre is untracked; marking it Modified attaches it so that all its
                // columns are written back by key.
                ctx.Entry(genre).State = EntityState.Modified;
                ctx.SaveChanges();
            }
        }

        public void RemoveGenre(int id)
        {
            using (var ctx = new ApplicationDbContext())
            {
                // An unknown id yields null here, so removing a missing genre quietly does
                // nothing.
                var genre = FindGenreById(id);
                if (genre == null)
                    return;
                // Attach is required because the found genre belongs to a disposed context and is
                // not tracked by this one.
                ctx.Genres.Attach(genre);
                ctx.Genres.Remove(genre);
                ctx.SaveChanges();
            }
        }
    }
}
