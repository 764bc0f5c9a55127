/*
 * Sends JSON HTTP requests through coroutines that run on one hidden MonoBehaviour kept across
 * scenes. The static Get and Post overloads build a UnityWebRequest and start SendWebRequest on
 * the lazily created instance. The generic overloads serialize the request object and wrap the
 * success callback so that the reply text is parsed with JsonUtility. A finished request calls
 * either errorCallback with a readable message or the data callback with the body.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Monolith
{
    public class JSONRestAPI : MonoBehaviour
    {
        private static JSONRestAPI _instance;

        private static JSONRestAPI Instance
        {
            get
            {
                // Adding the component runs Awake at once, and Awake stores it in _instance, so
                // the return below sees the new object.
                if (_instance == null)
                {
                    GameObject go = new GameObject("JSONRestAPI");
                    go.AddComponent<JSONRestAPI>();
                }
                return _instance;
            }
        }

        private void Awake()
        {
            // A second JSONRestAPI, such as one placed in a scene later, destroys its own
            // GameObject so the first one stays.
            if (_instance != null)
            {
                Destroy(gameObject);
                return;
            }
            // Kept across scene loads so that coroutines still in flight are not stopped by a
            // scene change.
            DontDestroyOnLoad(gameObject);
            _instance = this;
        }

        public static void Get(string url, Action<string> errorCallback, Action<string> dataText)
        {
            Get(url, null, errorCallback, dataText);
        }

        public static void Get(string url, string apiKey, Action<string> errorCallback, Action<string> dataText)
        {
            Instance.StartCoroutine(Instance.SendWebRequest(UnityWebRequest.Get(url), apiKey, errorCallback, dataText));
        }

        public static void Post(string url, string requestJSON, Action<string> errorCallback, Action<string> dataText)
        {
            Post(url, null, requestJSON, errorCallback, dataText);

        }

        public static void Post(string url, string apiKey, string requestJSON, Action<string> errorCallback, Action<string> dataText)
        {
            UnityWebRequest req = new UnityWebRequest(url, "POST");
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(requestJSON);
            req.uploadHandler = new UploadHandlerRaw(bodyRaw);
            // A request built with this constructor has no handlers, so both are attached here;
            // SendWebRequest reads downloadHandler.text from the buffer.
            req.downloadHandler = new DownloadHandlerBuffer();
            Instance.StartCoroutine(Instance.SendWebRequest(req, apiKey, errorCallback, dataText));
        }

        public static void Get<ResponseType>(string url, Action<string> errorCallback, Action<ResponseType> dataObject)
        {
            Get(url, null, errorCallback, dataObject);
        }

        public static void Get<ResponseType>(string url, string apiKey, Action<string> errorCallback, Action<ResponseType> dataObject)
        {
            // Parsing happens inside the success callback, so only network and HTTP failures reach
            // errorCallback.
            Get(url, apiKey, errorCallback, delegate (string data)
            {
                dataObject(JsonUtility.FromJson<ResponseType>(data));
            });
        }

        public static void Post<ResponseType>(string url, object requestObject, Action<string> errorCallback, Action<ResponseType> dataObject)
        {
            Post<ResponseType>(url, null, requestObject, errorCallback, dataObject);
        }

        public static void Post<ResponseType>(string url, string apiKey, object requestObject, Action<string> errorCallback, Action<ResponseType> dataObject)
        {
            // ToJson writes the public serializable fields of requestObject's runtime type, which
            // is how a MonolithRequest subclass sends its Function and Params.
            Post(url, apiKey, JsonUtility.ToJson(requestObject), errorCallback, delegate (string data)
            {
                dataObject(JsonUtility.FromJson<ResponseType>(data));
            });
        }

        private IEnumerator SendWebRequest(UnityWebRequest www, string apiKey, Action<string> errorCallback, Action<string> dataString)
        {
            using (www)
            {
                www.SetRequestHeader("Content-Type", "application/json");
                if (!string.IsNullOrEmpty(apiKey))
                {
                    www.SetRequestHeader("x-api-key", apiKey);
                }
                yield return www.SendWebRequest();

                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.Log(www.error);
                    // An error text containing "Unknown Error" becomes a connection message, and
                    // any other error is passed on with a prefix.
                    if (www.error.Contains("Unknown Error"))
                    {
                        errorCallback("Can't connect... Please check your internet connection");
                    }
                    else
                    {
                        errorCallback("Request failed...: " + www.error);
                    }
                }
                else
                {
                    dataString(www.downloadHandler.text);
                }
            }
        }
    }
}
