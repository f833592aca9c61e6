/*
 * Builds table models over a fake request at the site root and checks what they derive from the
 * get action's expression. These values are the controller and action names, the source URLs and
 * the column lists. They also include the add, update and delete actions found on the controller,
 * and the HTML and script text for editing, adding and master-detail tables. One test runs a
 * DataTableResult directly to check the JSON it writes. The models and controllers come from the
 * test namespace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Xunit;

namespace MvcDataTables.Tests
{
    public class DataTableModelTests
    {
        /// <summary>
        /// A static constructor runs once, so the global route table gets the Default route only
        /// once; URLs such as /Episode/GetEpisodes are built from it.
        /// </summary>
        static DataTableModelTests()
        {
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { id = UrlParameter.Optional });
        }

        private static RequestContext NewRequestContext(TextWriter output)
        {
            var httpContext = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(output));
            return new RequestContext(new HttpContextWrapper(httpContext), new RouteData());
        }

        /// <summary>
        /// Gives each model a fresh view context, so no test shares response output with another.
        /// </summary>
        private static DataTableModel Model<TController, T>(Expression<Func<TController, DataTableResult<T>>> getFunction)
        {
            var viewContext = new ViewContext { RequestContext = NewRequestContext(new StringWriter()) };
            return new HtmlHelper(viewContext, new ViewPage()).DataTableModel(getFunction);
        }

        [Fact]
        public void TableIsBuiltFromGetAction()
        {
            var model = Model<EpisodeController, Episode>(c => c.GetEpisodes(null));

            Assert.Equal("Episode", model.Controller);
            Assert.Equal("GetEpisodes", model.GetAction);
            Assert.Equal("/Episode/GetEpisodes", model.GetSource);
            // Columns follow the property order of Episode, and Characters counts as readable even
            // though it is a list.
            Assert.Equal(new[] { "Id", "Title", "Summary", "Characters" }, model.ReadableColumns);
        }

        [Fact]
        public void AddUpdateAndDeleteActionsAreFoundByName()
        {
            var model = Model<EpisodeController, Episode>(c => c.GetEpisodes(null));

            Assert.True(model.IsAddable);
            Assert.True(model.IsEditable);
            Assert.Equal("/Episode/AddEpisode", model.AddSource);
            Assert.Equal("/Episode/UpdateEpisode", model.UpdateSource);
            Assert.Equal("/Episode/DeleteEpisode", model.DeleteSource);
        }

        [Fact]
        public void EditableHtmlNamesTheUrlsAndAnEditorPerEditableColumn()
        {
            var html = Model<EpisodeController, Episode>(c => c.GetEpisodes(null)).EditableHtml;

            Assert.Contains("sUpdateURL: \"/Episode/UpdateEpisode\",", html);
            Assert.Contains("sAddURL: \"/Episode/AddEpisode\",", html);
            Assert.Contains("sDeleteURL: \"/Episode/DeleteEpisode\",", html);
            // Id has no EditableColumn mark, so its slot in aoColumns is null, while Summary gets
            // an editor whose indicator names it.
            Assert.Contains("\"aoColumns\": [null,", html);
            Assert.Contains("indicator: \"Saving Summary...\"", html);
            Assert.DoesNotContain("Saving Title", html);
        }

        [Fact]
        public void AddableHtmlHasAFormForTheTableAndEachSubTable()
        {
            var model = Model<EpisodeController, Episode>(c => c.GetEpisodes(null));

            Assert.Contains("<form id=\"formAddNewRow\" action=\"#\" title=\"Add Episode\">", model.AddableHtml);
            Assert.Contains("<input type=\"text\" name=\"Title\" id=\"Title\"/>", model.AddableHtml);
            // Characters is a list, so it gets no text input on the main form; instead it gets its
            // own hidden form built from Character's properties.
            Assert.DoesNotContain("name=\"Characters\"", model.AddableHtml);

            var subTables = model.AddableHtmlForEnumeratedTypes;
            Assert.Contains("<form id=\"Characters\"", subTables);
            Assert.Contains("<input type=\"text\" name=\"Name\" id=\"Name\"/>", subTables);
            Assert.Contains("$(\"#Characters\").hide();", subTables);
        }

        [Fact]
        public void MasterDetailScriptPointsAtTheChildActions()
        {
            var model = Model<EpisodeController, Episode>(c => c.GetEpisodes(null));

            Assert.True(model.IsMasterDetail);
            // The script maps the Characters header to an empty detail table with Character's
            // columns, the child get action, the controller path and the child add action.
            Assert.Contains("if (header == \"Characters\") { tableHtml = \"<table><thead><tr><th>Id</th><th>Name</th></tr></thead><tbody></tbody></table>\"; "
                + "ajaxSource = \"/Episode/GetCharacters\"; controller = \"/Episode\"; action = \"/AddCharacter\"; }", model.MasterDetailJavascript);
            Assert.Contains("return([\"Characters\"]);", model.GetEditableClientsideFunctions);
        }

        [Fact]
        public void ResultWritesTheRequestedPageAsJson()
        {
            var rows = new List<Character> { new Character { Id = 1, Name = "Ann" }, new Character { Id = 2, Name = "Bob" }, new Character { Id = 3 } };
            var output = new StringWriter();
            var requestContext = NewRequestContext(output);

            // Start 1 skips Ann, and length 5 exceeds what remains, so Bob and the third row are
            // written; both totals still count all three rows, and the null Name becomes an empty
            // string.
            new DataTableResult<Character>(rows, new DataTableViewModel { sEcho = 4, iDisplayStart = 1, iDisplayLength = 5 })
                .ExecuteResult(new ControllerContext(requestContext, new CastController()));
            requestContext.HttpContext.Response.Flush();

            Assert.Equal("{\"sEcho\":4,\"iTotalRecords\":3,\"iTotalDisplayRecords\":3,\"aaData\":[[\"2\",\"Bob\"],[\"3\",\"\"]]}", output.ToString());
        }

        [Fact]
        public void TableWithoutActionsIsNeitherAddableNorEditable()
        {
            // CastController has only a get action and Character has no list property, so nothing
            // is addable, editable or master-detail, and the delete source is an empty string.
            var model = Model<CastController, Character>(c => c.GetCharacters(null));

            Assert.False(model.IsAddable);
            Assert.False(model.IsEditable);
            Assert.False(model.IsMasterDetail);
            Assert.Equal("", model.DeleteSource);
            Assert.DoesNotContain("/Cast/", model.EditableHtml);
        }

        [Fact]
        public void ExactActionNameBeatsPrefixedOne()
        {
            // ArchiveController declares AddToArchive before AddEpisode, yet the exact name still
            // wins.
            Assert.Equal("AddEpisode", Model<ArchiveController, Episode>(c => c.GetEpisodes(null)).AddAction);
        }

        [Fact]
        public void EditableColumnAttributeLimitsEditableColumnsElseAllWriteableAre()
        {
            // Episode marks only Summary, while Character marks nothing, so all of Character's
            // writeable properties, Id and Name, are editable.
            Assert.Equal(new[] { "Summary" }, Model<EpisodeController, Episode>(c => c.GetEpisodes(null)).EditableColumns);
            Assert.Equal(new[] { "Id", "Name" }, Model<CastController, Character>(c => c.GetCharacters(null)).EditableColumns);
        }
    }
}
