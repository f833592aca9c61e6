/*
 * Model types and controllers that the tests hand to the table model, which reads their properties
 * and action names. The action bodies return null because the tests never invoke them.
 * EpisodeController carries the full set of get, add, update, delete and child actions, while
 * CastController has only a get action.
 */
using System.Collections.Generic;
using System.Web.Mvc;

namespace MvcDataTables.Tests
{
    public class Character
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class Episode
    {
        public int Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// The only marked property, so EditableColumns for Episode holds Summary alone.
        /// </summary>
        [EditableColumn]
        public string Summary { get; set; }
        public List<Character> Characters { get; set; }
    }

    public class EpisodeController : Controller
    {
        public DataTableResult<Episode> GetEpisodes(DataTableViewModel request) { return null; }
        public JsonResult AddEpisode(Episode episode) { return null; }
        public JsonResult UpdateEpisode(int id, string value, string columnName) { return null; }
        public JsonResult DeleteEpisode(Episode episode) { return null; }
        public DataTableResult<Character> GetCharacters(DataTableViewModel request, Episode episode) { return null; }
        public JsonResult AddCharacter(Character character) { return null; }
    }

    /// <summary>
    /// A prefixed add action declared before the exact one.
    /// </summary>
    public class ArchiveController : Controller
    {
        public DataTableResult<Episode> GetEpisodes(DataTableViewModel request) { return null; }
        /// <summary>
        /// Starts with Add and takes an Episode just like AddEpisode, so only the exact name can
        /// decide which action the model picks.
        /// </summary>
        public JsonResult AddToArchive(Episode episode) { return null; }
        public JsonResult AddEpisode(Episode episode) { return null; }
    }

    public class CastController : Controller
    {
        public DataTableResult<Character> GetCharacters(DataTableViewModel request) { return null; }
    }
}
