// Stand-in for the Proyecto26 RestClient package and the UnityWebRequest it sends through: real HTTP with
// HttpClient, JSON bodies, and promises whose callbacks run on the frame loop in a later frame.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace UnityEngine.Networking {
    public class UnityWebRequest {
        static readonly HttpClient client = new HttpClient();
        readonly HttpRequestMessage request;
        public string text = "";
        public string error;

        public UnityWebRequest(string url, string method, string json) {
            request = new HttpRequestMessage(new HttpMethod(method), url);
            if (json != null) {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
        }

        public void SetRequestHeader(string name, string value) => request.Headers.TryAddWithoutValidation(name, value);

        public async Task SendWebRequest() {
            try {
                HttpResponseMessage response = await client.SendAsync(request);
                text = await response.Content.ReadAsStringAsync();
                if ((int)response.StatusCode >= 400) {
                    error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
                }
            } catch (HttpRequestException e) {
                error = e.Message;
            }
        }
    }
}

namespace Proyecto26 {
    public class ResponseHelper {
        public string Text;
    }

    public class RequestException : Exception {
        public string Response;
        public RequestException(string message, string response) : base(message) => Response = response;
    }

    public class Promise<T> {
        Action<T> resolved;
        Action<Exception> rejected;

        public Promise<T> Then(Action<T> onResolved) {
            resolved = onResolved;
            return this;
        }

        public Promise<T> Catch(Action<Exception> onRejected) {
            rejected = onRejected;
            return this;
        }

        internal void Settle(Func<T> result) {
            try {
                resolved?.Invoke(result());
            } catch (Exception e) {
                rejected?.Invoke(e);
            }
        }
    }

    public static class RestClient {
        public static Dictionary<string, string> DefaultRequestHeaders = new Dictionary<string, string>();

        public static Promise<ResponseHelper> Post(string url, object body) {
            return Send(url, "POST", JsonUtility.ToJson(body), text => new ResponseHelper { Text = text });
        }

        public static Promise<T[]> GetArray<T>(string url) {
            return Send(url, "GET", null, JsonUtility.FromJson<T[]>);
        }

        static Promise<T> Send<T>(string url, string method, string json, Func<string, T> parse) {
            var promise = new Promise<T>();
            var request = new UnityWebRequest(url, method, json);
            foreach (var header in DefaultRequestHeaders) {
                request.SetRequestHeader(header.Key, header.Value);
            }
            request.SendWebRequest().ContinueWith(_ => Engine.callbacks.Enqueue(() => promise.Settle(
                () => request.error == null ? parse(request.text) : throw new RequestException(request.error, request.text))));
            return promise;
        }
    }
}
