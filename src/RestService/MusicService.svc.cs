/*
 * Songs are read and written through one short-lived ApplicationDbContext per call. Unlike the
 * other services, the lookup takes its id as text and converts it with int.Parse. RemoveSong
 * reuses that lookup, so it first turns its int id into a string. The found entity is then
 * attached to the current context before it is deleted.
 */
using MusicCatalog.Models;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.ServiceModel;

namespace RestService
{
    public class MusicService : IMusicService
    {
        public IEnumerable<Song> GetAllSongs()
        {
            using (var ctx = new ApplicationDbContext())
            {
                // ToList fetches the songs before the context closes.
                var songs = ctx.Songs.ToList();
                return songs;
            }
        }

        public Song FindSongById(string id)
        {
            using (var ctx = new ApplicationDbContext())
            {
                // int.Parse throws on null, non-numeric or out-of-range text; for example, "42"
                // becomes 42 and "4x" fails.
                int songId = int.Parse(id);
                var song = ctx.Songs.FirstOrDefault(s => s.Id == songId);
                return song;
            }
        }

        public void AddSong(Song song)
        {
            using (var ctx = new ApplicationDbContext())
            {
                ctx.Songs.Add(song);
                ctx.SaveChanges();
            }
        }

        public void EditSong(Song song)
        {
            using (var ctx = new ApplicationDbContext())
            {
                // Marking the song Modified attaches it and updates all its mapped columns,
                // matched by key.
                ctx.Entry(song).State = EntityState.Modified;
                ctx.SaveChanges();
            }
        }

        public void RemoveSong(int id)
        {
            using (var ctx = new ApplicationDbContext())
            {
                // The int is round-tripped through text so it fits FindSongById; for example, 7
                // becomes "7", which is parsed back to 7.
                var song = FindSongById(id.ToString());
                if (song == null)
                    return;
                // The song was loaded by another, already disposed context, so it is attached here
                // before Remove.
                ctx.Songs.Attach(song);
                ctx.Songs.Remove(song);
                ctx.SaveChanges();
            }
        }
    }
}
