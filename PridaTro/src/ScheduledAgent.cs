/*
 * Runs as a background task that posts a one-element XML request, carrying the stored session id,
 * to a news server and writes a title from the reply onto the back of the app's first live tile.
 * The constructor hooks a debugger break onto unhandled exceptions. OnInvoke gives WebClientMaker
 * a success callback and uses NotifyComplete as the failure callback, so either path ends by
 * telling the scheduler the run is over.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.IO.IsolatedStorage;
using System.Net;
using System.Xml.Linq;
using System.Windows;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

using System.Windows.Resources;
using System.Windows.Controls;
using System.Text;

namespace PridaTro
{
    public class ScheduledAgent : ScheduledTaskAgent
    {
        /// <summary>
        /// Static flag shared by all agent instances, so later constructions skip subscribing the
        /// handler again.
        /// </summary>
        private static volatile bool _classInitialized;

        /// <remarks>
        /// ScheduledAgent 构造函数，初始化 UnhandledException 处理程序
        /// </remarks>
        public ScheduledAgent()
        {
            if (!_classInitialized)
            {
                _classInitialized = true;
                // 订阅托管异常处理程序
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    Application.Current.UnhandledException += ScheduledAgent_UnhandledException;
                });
            }
        }

        /// 出现未处理的异常时执行的代码
        private void ScheduledAgent_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // 出现未处理的异常；强行进入调试器
                Debugger.Break();
            }
        }



        /// <summary>
        /// Field initializer, evaluated when each agent instance is built; First throws if there
        /// are no active tiles.
        /// </summary>
        public ShellTile TileToFind = ShellTile.ActiveTiles.First();

        /// <summary>
        /// 执行定期任务或资源密集型任务时调用的代码
        /// </summary>
        protected override void OnInvoke(ScheduledTask task)
        {
            // With no stored "SessionId" the request is still sent, with an empty sessionid
            // attribute.
            string sessionId = string.Empty;
            IsolatedStorageSettings isolatedStore = IsolatedStorageSettings.ApplicationSettings;
            if (isolatedStore.Contains("SessionId"))
            {
                sessionId = (string)isolatedStore["SessionId"];
            }
            
            //最新快报

            string postmsgs = string.Empty;
            StringBuilder postmsgsBuilder = new StringBuilder();
            // Builds a single self-closing request element whose attributes are the whole POST
            // body.
            postmsgsBuilder.Append("<request  ")
                .Append("cmd=\"kb\" ")
                .Append("pid=\"2.8\" ")
                .Append("sessionid=\"" + sessionId + "\" ")
                .Append("fake=\"1\" ")
                .Append("/>");

            postmsgs = postmsgsBuilder.ToString();
            

            WebClientMaker wcm = new WebClientMaker();
            wcm.StartWithPost("http://s.newsfeed.example/", (UploadStringCompletedEventArgs e) => {
                string szText = string.Empty;
                // If parsing or reading Result throws, WebClientMaker's catch calls NotifyComplete
                // instead.
                XElement webresult = XElement.Parse(e.Result);
                XElement newmsg = webresult.Element("msgs");
                if (newmsg != null)
                {
                    // Each child overwrites szText, so the last one wins: with three items, the
                    // third title is shown.
                    foreach (XElement item in newmsg.Elements())
                    {
                        szText = item.Attribute("title").Value;//快报内容；
                    }
                }
                // An empty reply or missing msgs element leaves the tile unchanged.
                if (!string.IsNullOrEmpty(szText) && TileToFind != null)
                {
                    // Tile update errors are swallowed so NotifyComplete below still runs.
                    try
                    {
                        StandardTileData currentTileData = new StandardTileData
                        {
                            Title = "资讯",
                            BackgroundImage = new Uri("Background.png", UriKind.Relative),
                            Count = 0,
                            BackTitle = "资讯快报",
                            BackBackgroundImage = new Uri("Background2.png", UriKind.Relative),
                            BackContent = szText,

                        };
                        TileToFind.Update(currentTileData);
                    }
                    catch (Exception)
                    {
                    }
                }
                NotifyComplete();
            }, NotifyComplete, postmsgs);

        }
    }

   
}
