/*
 * Sends GET and POST calls to one base address with OkHttp and turns the response body into a
 * result. Each Execute call builds a fresh OkHttpClient with per-request timeouts, falling back to
 * the field defaults when a timeout is 0, and forces a network fetch that bypasses the cache. The
 * generic Execute parses a bool body directly and deserializes anything else with Newtonsoft.Json.
 * On any exception it returns default(T), so callers get null or false. The static bitmap helpers
 * download an image with a 30-second max-age cache header and decode it with BitmapFactory.
 */
using System;
using Newtonsoft.Json;
using Android.Graphics;
using Android.Widget;
using Square.OkHttp3;

using Dns = Square.OkHttp3.Dns;

namespace MyDaltenia
{
	public class WCFRestClient
    {
		string baseUrl = "";
		/// <summary>
		/// Replaced by a newly built client on every Execute call; the instance created here is
		/// never used for a request.
		/// </summary>
		OkHttpClient htClient = new OkHttpClient();
		/// <summary>
		/// Default timeouts in milliseconds, used when the matching WCFRequest timeout is 0.
		/// </summary>
		long defaultTimeout = 12000;
		long readTimeout = 30000;
		long writeTimeout = 60000;

		/// <summary>
		/// Shared by every instance: JSON bodies go out as application/json and Text bodies as
		/// text/plain, both UTF-8.
		/// </summary>
		public static MediaType JSON = MediaType.Parse("application/json; charset=utf-8");
		public static MediaType Text = MediaType.Parse("text/plain; charset=utf-8");

		public WCFRestClient(string RestAddress)
        {
            baseUrl = RestAddress;
        }

       

        /// <summary>
        /// Execute is a blocking OkHttp call, so this runs on the calling thread until the response
        /// arrives or a timeout ends it. Methods other than GET and POST skip both branches and
        /// return default(T) without sending anything.
        /// </summary>
        public T Execute<T>(WCFRequest request)
        {
            try
            {
                if (request.Method == Methods.GET)
                {

                    if (request.Function != "")
                        request.Function = "/"+request.Function;

					var res_str = "";

					using (var client = new OkHttpClient.Builder())
					{
						// A non-zero request value wins: Timeout 5000 gives a 5-second connect
						// timeout, and 0 falls back to 12000.
						if (request.Timeout != 0)
							client.ConnectTimeout(request.Timeout, Java.Util.Concurrent.TimeUnit.Milliseconds);
						else
							client.ConnectTimeout(defaultTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);

						if (request.ReadTimeout != 0)
							client.ReadTimeout(request.ReadTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);
						else
							client.ReadTimeout(readTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);

						if (request.WriteTimeout != 0)
							client.WriteTimeout(request.WriteTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);
						else
							client.WriteTimeout(writeTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);

						client.Dns(Dns.System);
						htClient = client.Build();
						// ForceNetwork skips any cached response and always asks the server.
						var cacheCont = CacheControl.ForceNetwork;

						var request_get = new Request.Builder()
						 .CacheControl(cacheCont)
						 .Url(baseUrl + request.Function)
						 .Get()
						 .Build();

						// Reads the whole body as a string, which also closes the response.
						res_str = htClient.NewCall(request_get).Execute().Body().String();
					}

					if (typeof(T) == typeof(Boolean))
					{
						
						// Convert.ChangeType parses the text the way Boolean.Parse does: "true" or
						// "False" give a bool, and any other body throws, ending in the catch with
						// false.
						return (T)Convert.ChangeType(res_str, typeof(T));
					}
					else
					{
						var result = JsonConvert.DeserializeObject<T>(res_str);
						return result;
					}
				}
                else if (request.Method == Methods.POST)
                {
                    if (request.Function != "")
                        request.Function = "/" + request.Function;

                    // MicrosoftDateFormat writes DateTime values as \/Date(ticks)\/ strings.
                    var jsonSettings = new JsonSerializerSettings()
                    {
                        DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
                    };

					// Only Text sends PostData.ToString() as-is; every other bodyType, XML
					// included, takes the JSON branch below.
					if(request.bodyType == BodyType.Text){
						var postResponse = "";

						using (RequestBody body = RequestBody.Create(Text, request.PostData.ToString()))
						{
                    		var cacheCont = CacheControl.ForceNetwork;

							var client = new OkHttpClient.Builder();

							if (request.Timeout != 0)
								client.ConnectTimeout(request.Timeout, Java.Util.Concurrent.TimeUnit.Milliseconds);
							else
								client.ConnectTimeout(defaultTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);

							if (request.ReadTimeout != 0)
								client.ReadTimeout(request.ReadTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);
							else
								client.ReadTimeout(readTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);

							if (request.WriteTimeout != 0)
								client.WriteTimeout(request.WriteTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);
							else
								client.WriteTimeout(writeTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);

							client.Dns(Dns.System);
							htClient = client.Build();

							var req = new Request.Builder()
							.CacheControl(cacheCont)
							.Url(baseUrl + request.Function)
							.Post(body)
							.Build();

							postResponse = htClient.NewCall(req).Execute().Body().String();
						}

						if (typeof(T) == typeof(Boolean))
						{
							return (T)Convert.ChangeType(postResponse, typeof(T));
						}
						else
						{
							var result = JsonConvert.DeserializeObject<T>(postResponse);
							return result;
						}
					}else{
						var postResponse = "";

						// The body is PostData serialized to JSON with the date settings above.
						using (RequestBody body = RequestBody.Create(JSON,JsonConvert.SerializeObject(request.PostData,jsonSettings)))
						{
							var cacheCont = CacheControl.ForceNetwork;

							// Building the request before the client is harmless, because the
							// request holds no reference to the client.
							var req = new Request.Builder()
							.CacheControl(cacheCont)
							.Url(baseUrl + request.Function)
							.Post(body)
							.Build();

							var client = new OkHttpClient.Builder();

							if (request.Timeout != 0)
								client.ConnectTimeout(request.Timeout, Java.Util.Concurrent.TimeUnit.Milliseconds);
							else
								client.ConnectTimeout(defaultTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);

							if (request.ReadTimeout != 0)
								client.ReadTimeout(request.ReadTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);
							else
								client.ReadTimeout(readTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);

							if (request.WriteTimeout != 0)
								client.WriteTimeout(request.WriteTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);
							else
								client.WriteTimeout(writeTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);

							client.Dns(Dns.System);
							htClient = client.Build();

							postResponse = htClient.NewCall(req).Execute().Body().String();
						}

						if (typeof(T) == typeof(Boolean))
						{
							return (T)Convert.ChangeType(postResponse, typeof(T));
						}
						else
						{
							var result = JsonConvert.DeserializeObject<T>(postResponse);
							return result;
						}
					}
                }
            }
            catch (Exception ex)
            {
				// Timeouts are dropped silently; any other failure text goes to Tools.SendDebug
				// before the method falls through to default(T).
				if(!ex.ToString().ToLower().Contains("timeout") && !ex.ToString().ToLower().Contains("timedout"))
                	Tools.SendDebug(ex.ToString(), 10000);
            }

            return default(T);
        }

        /// <summary>
        /// Same request building as Execute&lt;T&gt;, but the body is read and discarded, and every
        /// exception is swallowed with no report.
        /// </summary>
        public void Execute(WCFRequest request)
        {
            try
            {

                if (request.Method == Methods.GET)
                {
                    if (request.Function != "")
                        request.Function = "/" + request.Function;

					using (var client = new OkHttpClient.Builder())
					{
						if (request.Timeout != 0)
							client.ConnectTimeout(request.Timeout, Java.Util.Concurrent.TimeUnit.Milliseconds);
						else
							client.ConnectTimeout(defaultTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);

						if (request.ReadTimeout != 0)
							client.ReadTimeout(request.ReadTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);
						else
							client.ReadTimeout(readTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);

						if (request.WriteTimeout != 0)
							client.WriteTimeout(request.WriteTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);
						else
							client.WriteTimeout(writeTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);

						client.Dns(Dns.System);

						htClient = client.Build();
						var cacheCont = CacheControl.ForceNetwork;

						var request_get = new Request.Builder()
						 .CacheControl(cacheCont)
						 .Url(baseUrl + request.Function)
						 .Get()
						 .Build();

						// Reading the body consumes and closes the response even though the text
						// is not used.
						htClient.NewCall(request_get).Execute().Body().String();
					}
			
					return;
				}
				else if (request.Method == Methods.POST)
				{
					if (request.Function != "")
						request.Function = "/" + request.Function;

					var jsonSettings = new JsonSerializerSettings()
					{
						DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
					};

					if (request.bodyType == BodyType.Text)
					{
						RequestBody body = RequestBody.Create(Text, request.PostData.ToString());
                    	var cacheCont = CacheControl.ForceNetwork;

						using (var client = new OkHttpClient.Builder())
						{
							if (request.Timeout != 0)
								client.ConnectTimeout(request.Timeout, Java.Util.Concurrent.TimeUnit.Milliseconds);
							else
								client.ConnectTimeout(defaultTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);

							if (request.ReadTimeout != 0)
								client.ReadTimeout(request.ReadTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);
							else
								client.ReadTimeout(readTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);

							if (request.WriteTimeout != 0)
								client.WriteTimeout(request.WriteTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);
							else
								client.WriteTimeout(writeTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);

							client.Dns(Dns.System);
							htClient = client.Build();

							var req = new Request.Builder()
							.CacheControl(cacheCont)
							.Url(baseUrl + request.Function)
							.Post(body)
							.Build();

							htClient.NewCall(req).Execute().Body().String();
						}

						return;
					}else{
						using (RequestBody body = RequestBody.Create(JSON,JsonConvert.SerializeObject(request.PostData,jsonSettings)))
						{
							var cacheCont = CacheControl.ForceNetwork;

							var req = new Request.Builder()
							.CacheControl(cacheCont)
							.Url(baseUrl + request.Function)
							.Post(body)
							.Build();

							var client = new OkHttpClient.Builder();

							if (request.Timeout != 0)
								client.ConnectTimeout(request.Timeout, Java.Util.Concurrent.TimeUnit.Milliseconds);
							else
								client.ConnectTimeout(defaultTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);

							if (request.ReadTimeout != 0)
								client.ReadTimeout(request.ReadTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);
							else
								client.ReadTimeout(readTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);

							if (request.WriteTimeout != 0)
								client.WriteTimeout(request.WriteTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);
							else
								client.WriteTimeout(writeTimeout, Java.Util.Concurrent.TimeUnit.Milliseconds);

							client.Dns(Dns.System);
							htClient = client.Build();


							htClient.NewCall(req).Execute().Body().String();
						}
					}

					return;
				}
            }
            catch (Exception ex)
            {

            }
        }

		/// <summary>
		/// Only GET and POST are handled by Execute; the others do nothing there.
		/// </summary>
		public enum Methods
		{
			GET,
			POST,
			UPDATE,
			PUT
		}

		public enum BodyType
		{
			Text,
			JSON,
			XML
		}

		public class WCFRequest
		{
			public Methods Method;
			/// <summary>
			/// Timeout, ReadTimeout and WriteTimeout are in milliseconds, and 0 means use the
			/// client defaults.
			/// </summary>
			public long Timeout;
			public long ReadTimeout;
			public long WriteTimeout;
			/// <summary>
			/// Relative path appended to the base address, with a leading slash added by Execute.
			/// Add needs it non-null, so build with the string constructor before calling Add.
			/// </summary>
			public string Function;
			public BodyType bodyType;
			public object PostData;

			public WCFRequest() { }
			public WCFRequest(string function) { Function = function; }
			public WCFRequest Add(string name, string value)
			{
				// The first pair uses "?" and later pairs "&". Only the value is escaped:
				// Add("id","a b") on "User" gives "User?id=a%20b", and a further Add("x","1")
				// gives "User?id=a%20b&x=1".
				Function += (Function.Contains("?") ? "&" : "?") + name + "=" + Uri.EscapeDataString(value);
				return this;
			}
		}

		/// <summary>
		/// Same download as GetBitmap(string), but on failure falls back to the ic_face_white_48dp
		/// drawable from mn's resources.
		/// </summary>
		public static Bitmap GetBitmap(string Url, main mn)
        {
			// 1x1 ARGB_4444 placeholder, returned unchanged when every step fails.
			Bitmap bitmap = Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb4444);

			try{
				using (var client = new OkHttpClient())
				{
					var builder = new CacheControl.Builder();
					// Allows a cached response up to 30 seconds old, unlike the ForceNetwork
					// policy in Execute.
					builder.MaxAge(30, Java.Util.Concurrent.TimeUnit.Seconds);
                	var cacheCont = builder.Build();

					var request = new Request.Builder()
					.CacheControl(cacheCont)
					.Url(Url)
					.Get()
					.Build();

					var fileBytes = client.NewCall(request).Execute().Body().Bytes();

					// BitmapFactory.DecodeStream returns null for data it cannot decode, so the
					// result can be null rather than the placeholder.
					using (System.IO.Stream stream = client.NewCall(request).Execute().Body().ByteStream())
						bitmap = BitmapFactory.DecodeStream(stream);
				}
			}catch(Exception ex){

				// If loading the fallback drawable also fails, the placeholder from above is
				// returned.
				try
				{
					bitmap = BitmapFactory.DecodeResource(
						mn.Resources, Resource.Drawable.ic_face_white_48dp
					);
				}
				catch (Exception ex2)
				{
				}
			}

            return bitmap;
        }

		/// <summary>
		/// Errors are swallowed, leaving the 1x1 placeholder as the result.
		/// </summary>
		public static Bitmap GetBitmap(string Url)
        {
			Bitmap bitmap = Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb4444);

			try{
				using (var client = new OkHttpClient())
				{
					var builder = new CacheControl.Builder();
					builder.MaxAge(30, Java.Util.Concurrent.TimeUnit.Seconds);
                	var cacheCont = builder.Build();

					var request = new Request.Builder()
					.CacheControl(cacheCont)
					.Url(Url)
					.Get()
					.Build();

					var fileBytes = client.NewCall(request).Execute().Body().Bytes();

					using (System.IO.Stream stream = client.NewCall(request).Execute().Body().ByteStream())
						bitmap = BitmapFactory.DecodeStream(stream);
				}
			}catch(Exception ex){
			}

            return bitmap;
        }

		/// <summary>
		/// Sets the decoded image straight onto iv. On any failure the view keeps whatever image it
		/// already had.
		/// </summary>
		public static void SetBitmap(string Url, ImageView iv)
        {
			try{
				using (var client = new OkHttpClient())
				{
					var builder = new CacheControl.Builder();
					builder.MaxAge(30, Java.Util.Concurrent.TimeUnit.Seconds);
                	var cacheCont = builder.Build();

					var request = new Request.Builder()
					.CacheControl(cacheCont)
					.Url(Url)
					.Get()
					.Build();

					var fileBytes = client.NewCall(request).Execute().Body().Bytes();

					using (System.IO.Stream stream = 
						client.NewCall(request)
							.Execute()
							.Body()
							.ByteStream())
						iv.SetImageBitmap(BitmapFactory.DecodeStream(stream));
					
				}
				
			}catch(Exception ex){
			}
        }

    }
}
