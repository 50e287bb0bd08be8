/*
 * Wraps UniRx ObservableWWW GET and POST requests behind a lazily created shared instance, adding
 * a 30-second timeout and logging in debug builds. Callers pass a URL, a label used in log lines,
 * a success callback and a failure callback. Each call subscribes once, so the response text
 * arrives asynchronously through the success callback instead of being returned. Errors, including
 * timeouts, go to the failure callback.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UniRx;
using UnityEngine;

namespace Assets.Modules.Utility_Module {
    class UnirxConnection {

        /// <summary>
        /// Public and static, so code outside the class can read or replace it. getInstance creates
        /// an object only while this is null.
        /// </summary>
        public static UnirxConnection _instance = null;

        private UnirxConnection() {

        }

        public static UnirxConnection getInstance() {

            // The first call builds the instance, and later calls return that same object.
            _instance = _instance == null ? new UnirxConnection() : _instance;

            return _instance;

        }

        /// <summary>
        /// The form is only logged here. The request is a plain GET of callUrl, so the form's data
        /// is not sent.
        /// </summary>
        public void callGetConnection(string callUrl , string debugName , Action<string> CallBackString , Action connectionFailed , WWWForm form = null) {

            if (Debug.isDebugBuild) {
                Debug.Log(debugName + " url : " + callUrl);
                if (form != null) {
                    Debug.Log("form : " + Encoding.UTF8.GetString(form.data));

                }

            }


            // If the request produces no value within 30 seconds, Timeout turns it into an error,
            // which reaches the error handler below.
            Observable.Timeout(ObservableWWW.Get(callUrl) , TimeSpan.FromSeconds(30))
                .Subscribe(finalresponse => {

                    if (Debug.isDebugBuild) {
                        Debug.Log("Response : " + finalresponse);

                    }
                    CallBackString(finalresponse);

                } ,
               error => {
                   Debug.Log("connection validation error : " + error);
                   // This callback is invoked without a null check, so callers of the GET variant
                   // must pass one.
                   connectionFailed();
               });

        }

        public void callPostConnection(string callUrl , string debugName , WWWForm form ,
            Action<string> CallBackString , Action connectionFailed = null , Dictionary<string , string> header = null) {

            // Calls labelled "API Logging" skip request logging and response logging.
            if (!debugName.Equals("API Logging")) {
                if (Debug.isDebugBuild) {
                    Debug.Log(string.Empty + debugName + " url : " + callUrl);
                    Debug.Log("form : " + Encoding.UTF8.GetString(form.data));

                }

            }

            // When a header dictionary is given, the Post overload that sends headers is used.
            // Otherwise the plain form post is used.
            Observable.Timeout(header == null ? ObservableWWW.Post(callUrl , form) : ObservableWWW.Post(callUrl , form , header) , TimeSpan.FromSeconds(30))
                .Subscribe(finalresponse => {

                    if (!debugName.Equals("API Logging")) {
                        if (Debug.isDebugBuild) {
                            Debug.Log(string.Empty + debugName + " Response : " + finalresponse);
                        }


                    }

                    CallBackString(finalresponse);

                } ,
               error => {
                   Debug.Log("connection validation error : " + error);

                   // Unlike in the GET variant, the failure callback is optional here.
                   if (connectionFailed != null) {
                       connectionFailed();

                   }
               });

        }
    }
}
