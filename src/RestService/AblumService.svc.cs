/*
 * Each call opens its own ApplicationDbContext, does one read or write on the Ablums set and
 * disposes the context before returning, so no entity stays tracked between calls. Removal looks
 * the row up through FindAblumById and then reattaches it.
 */
using MusicCatalog.Models;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.ServiceModel;

namespace RestService
{
    public class AblumService : IAblumService
    {
        public IEnumerable<Ablum> GetAllAblums()
        {
            using (var ctx = new ApplicationDbContext())
            {
                // ToList runs the query while the context is still open; a lazy query returned
                // from here would fail once the context is disposed.
                var ablums = ctx.Ablums.ToList();
                return ablums;
            }
        }

        public Ablum FindAblumById(int id)
        {
            using (var ctx = new ApplicationDbContext())
            {
                var ablum = ctx.Ablums.FirstOrDefault(a => a.Id == id);
                return ablum;
            }
        }

        public void AddAblum(Ablum ablum)
        {
            using (var ctx = new ApplicationDbContext())
            {
                ctx.Ablums.Add(ablum);
                ctx.SaveChanges();
            }
        }

        public void EditAblum(Ablum ablum)
        {
            using (var ctx = new ApplicationDbContext())
            {
                // Setting the state Modified attaches the entity and makes SaveChanges update
                // every mapped column of the row with its key.
                ctx.Entry(ablum).State = EntityState.Modified;
                ctx.SaveChanges();
            }
        }

        public void RemoveAblum(int id)
        {
            using (var ctx = new ApplicationDbContext())
            {
                var ablum = FindAblumById(id);
                if (ablum == null)
                    return;
                // The entity came from FindAblumById's own context, which is already disposed, so
                // it must be attached here before Remove can delete it.
                ctx.Ablums.Attach(ablum);
                ctx.Ablums.Remove(ablum);
                ctx.SaveChanges();
            }
        }
    }
}
