/*
 * Status title plus detail lines returned by Process calls; starts as "OK" with an empty list.
 */
using System.Collections.Generic;

namespace DockMLibrary
{
    public class Result
    {
        public string Title { get; set;}
        public List<string> Detail { get; set; }
        public Result()
        {
            Title = "OK";
            Detail = new List<string>();
        }
    }
}
