/*
 * Returns a PrintAgentV3 record together with an auth token string as one response object.
 */
using PrintServerSharedModels;
using System;

namespace PELDERIX.PrintAgent3.Models
{
    public class CurrentConfigResponse
    {
        public PrintAgentV3 Agent { get; set; }
        public String AuthToken { get; set; }
    }
}
