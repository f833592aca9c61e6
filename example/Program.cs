/*
 * Serves an in-memory episode list through controller actions shaped for the DataTables plugin,
 * then prints to the console what a view would embed and what the get action writes. Main first
 * maps the default route and builds an HtmlHelper over a fake request so the table model can turn
 * action names into URLs. It then runs GetEpisodes for a two-row page through a ControllerContext
 * whose response writes into a StringWriter. The static Episodes list is the one piece of state
 * that every action reads or changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace MvcDataTables.Example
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
        /// Marks Summary as the only column edited in place; with no such mark on any property,
        /// every writeable property would be editable instead.
        /// </summary>
        [EditableColumn]
        public string Summary { get; set; }
        public List<Character> Characters { get; set; }
    }

    public class EpisodeController : Controller
    {
        /// <summary>
        /// Static, so it is shared by every controller instance and request, and adds and deletes
        /// last for the life of the process; Landfall has no Summary, which the table prints as an
        /// empty cell.
        /// </summary>
        private static readonly List<Episode> Episodes = new List<Episode>
        {
            new Episode { Id = 1, Title = "Pilot", Summary = "The crew meets.", Characters = new List<Character> { new Character { Id = 1, Name = "Ann" }, new Character { Id = 2, Name = "Bob" } } },
            new Episode { Id = 2, Title = "The Storm", Summary = "A night at sea.", Characters = new List<Character> { new Character { Id = 1, Name = "Ann" } } },
            new Episode { Id = 3, Title = "Landfall", Characters = new List<Character>() },
        };

        public DataTableResult<Episode> GetEpisodes(DataTableViewModel request)
        {
            return new DataTableResult<Episode>(Episodes, request);
        }

        public JsonResult AddEpisode(Episode episode)
        {
            Episodes.Add(episode);
            return Json(episode.Id);
        }

        public JsonResult UpdateEpisode(int id, string value, string columnName)
        {
            // Sets the property named by the edited column on the episode with that id; Single
            // throws when no episode, or more than one, has that id.
            typeof(Episode).GetProperty(columnName).SetValue(Episodes.Single(lmb => lmb.Id == id), value, null);
            return Json(value);
        }

        public JsonResult DeleteEpisode(Episode episode)
        {
            // RemoveAll returns how many episodes matched the id, so the client gets 0 when none
            // did.
            return Json(Episodes.RemoveAll(lmb => lmb.Id == episode.Id));
        }

        public DataTableResult<Character> GetCharacters(DataTableViewModel request, Episode episode)
        {
            // Feeds the detail table with the characters of the parent episode, found by id the
            // same way as in UpdateEpisode.
            return new DataTableResult<Character>(Episodes.Single(lmb => lmb.Id == episode.Id).Characters, request);
        }

        public JsonResult AddCharacter(Character character)
        {
            return Json(character.Id);
        }
    }

    public static class Program
    {
        private static RequestContext NewRequestContext(string url, string query, TextWriter output)
        {
            var httpContext = new HttpContext(new HttpRequest("", url, query), new HttpResponse(output));
            return new RequestContext(new HttpContextWrapper(httpContext), new RouteData());
        }

        public static void Main()
        {
            // The table model builds its source URLs, such as /Episode/GetEpisodes, from this
            // route.
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { id = UrlParameter.Optional });

            // What a view writes into its page.
            var viewContext = new ViewContext { RequestContext = NewRequestContext("http://localhost/", "", new StringWriter()) };
            // The lambda names the get action, from which the model finds the controller, the
            // other actions and the columns of Episode.
            var table = new HtmlHelper(viewContext, new ViewPage()).DataTableModel<EpisodeController, Episode>(c => c.GetEpisodes(null));

            Console.WriteLine("Get source: " + table.GetSource);
            Console.WriteLine("Add source: " + table.AddSource);
            Console.WriteLine("Update source: " + table.UpdateSource);
            Console.WriteLine("Delete source: " + table.DeleteSource);
            Console.WriteLine(table.EditableHtml);
            Console.WriteLine(table.AddableHtml);
            Console.WriteLine(table.AddableHtmlForEnumeratedTypes);
            Console.WriteLine(table.MasterDetailJavascript);
            Console.WriteLine(table.GetEditableClientsideFunctions);

            // What the plugin gets when it asks for the first two rows.
            var response = new StringWriter();
            // Start 0 and length 2 select Pilot and The Storm, while both totals still count all
            // three episodes; each row holds Id, Title, Summary and Characters as text.
            var requestContext = NewRequestContext("http://localhost/Episode/GetEpisodes", "sEcho=1&iDisplayStart=0&iDisplayLength=2", response);
            var controller = new EpisodeController();
            controller.GetEpisodes(new DataTableViewModel { sEcho = 1, iDisplayStart = 0, iDisplayLength = 2 })
                .ExecuteResult(new ControllerContext(requestContext, controller));
            // Flushing pushes the buffered JSON into the StringWriter before it is printed.
            requestContext.HttpContext.Response.Flush();
            Console.WriteLine(response);
        }
    }
}
