/*
 * The three WCF service contracts that AblumService, GenreService and MusicService implement are
 * declared here. Each exposes a get-all, a find, an add, an edit and a remove operation for its
 * entity type.
 */
using MusicCatalog.Models;
using System.Collections.Generic;
using System.ServiceModel;

namespace RestService
{
    /// <summary>
    /// ServiceContract exposes this interface as a WCF service, and each member marked
    /// OperationContract becomes a callable operation.
    /// </summary>
    [ServiceContract]
    public interface IAblumService
    {
        [OperationContract]
        IEnumerable<Ablum> GetAllAblums();

        [OperationContract]
        Ablum FindAblumById(int id);

        [OperationContract]
        void AddAblum(Ablum ablum);

        [OperationContract]
        void EditAblum(Ablum ablum);

        [OperationContract]
        void RemoveAblum(int id);
    }

    [ServiceContract]
    public interface IGenreService
    {
        [OperationContract]
        IEnumerable<Genre> GetAllGenres();

        [OperationContract]
        Genre FindGenreById(int id);

        [OperationContract]
        void AddGenre(Genre genre);

        [OperationContract]
        void EditGenre(Genre genre);

        [OperationContract]
        void RemoveGenre(int id);
    }

    [ServiceContract]
    public interface IMusicService
    {
        [OperationContract]
        IEnumerable<Song> GetAllSongs();

        /// <summary>
        /// Unlike the other lookups, this one takes its id as a string, and MusicService parses it
        /// to an int, so callers must send digits only.
        /// </summary>
        [OperationContract]
        Song FindSongById(string id);

        [OperationContract]
        void AddSong(Song song);

        [OperationContract]
        void EditSong(Song song);

        /// <summary>
        /// The remove operation takes an int even though the song lookup above takes text.
        /// </summary>
        [OperationContract]
        void RemoveSong(int id);
    }

}
