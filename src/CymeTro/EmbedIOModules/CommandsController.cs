/*
 * Web API controller with two POST endpoints that pass their JSON bodies to delegates assigned by
 * whoever builds the controller. For /request, the body's "data" object is handed to OnRequest
 * together with a fresh response object. The same body is then sent back with "data" replaced by
 * that response. /response hands the whole parsed body to OnResponse and answers with an empty
 * string.
 */
using System;
using System.Threading.Tasks;
using SimpleJSON;
using Unosquare.Labs.EmbedIO;
using Unosquare.Labs.EmbedIO.Constants;
using Unosquare.Labs.EmbedIO.Modules;

namespace CymeTro.EmbedIOModules
{
    public class CommandsController : WebApiController
    {
        public Func<JSONObject, JSONObject, Task> OnRequest;
        public Action<JSONObject> OnResponse;
        
        public CommandsController(IHttpContext context) : base(context)
        {
        }

        [WebApiHandler(HttpVerbs.Post, "/request")]
        public async Task<bool> RequestHandler()
        {
            var json = await this.RequestBodyAsync();
            var payload = JSONNode.Parse(json).AsObject;
            var request = payload["data"].AsObject;
            var response = new JSONObject();
            try
            {
                // "ok" is set before the handler runs, so a handler that returns normally reports
                // success. If it throws, "ok" becomes false, the exception text is added and the
                // status becomes 500, while any fields the handler already wrote stay in place.
                response["ok"] = true;
                if (OnRequest != null) await OnRequest(request, response);
            }
            catch (Exception e)
            {
                response["ok"] = false;
                response["message"] = e.Message;
                Response.StatusCode = 500;
            }
                
            // Other top-level fields of the request body are kept. For example,
            // {"id":3,"data":{...}} comes back as {"id":3,"data":{"ok":true,...}}.
            payload["data"] = response;
            return await this.StringResponseAsync(payload.ToString());
        }
        
        [WebApiHandler(HttpVerbs.Post, "/response")]
        public async Task<bool> ResponseHandler()
        {
            var json = await this.RequestBodyAsync();
            var payload = JSONNode.Parse(json).AsObject;
            
            OnResponse?.Invoke(payload);
            
            return await this.StringResponseAsync("");
        }
        
        /// <summary>
        /// Every response from this controller is marked as not cacheable.
        /// </summary>
        public override void SetDefaultHeaders() => this.NoCache();
    }
}
