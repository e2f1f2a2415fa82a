/*
 * Copies a RestSharp response and parses its body in two stages: the non-generic class
 * deserializes the body into ApiResponse, and the generic class converts each result element to T.
 * Parse failures are stored in ResponseBodyJsonException or ResultJsonException instead of being
 * thrown, so callers check StatusCode and ApiResponse before using the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RestSharp;

namespace EVTARA.FIT.FiberChek.Application.LocationService
{
	public class MapRestResponse<T> : MapRestResponse
	{
		public MapRestResponse(IRestResponse other) : base(other)
		{
			Results = new List<T>();//Create new list here
			if (ApiResponse != null && ApiResponse.Results != null)
			{
				try
				{
					// If an element fails to convert, the elements before it stay in Results and
					// the rest are skipped. With three results and the second one malformed,
					// Results holds one item.
					foreach (var result in ApiResponse.Results)
						Results.Add(result.ToObject<T>());
				}
				catch (Exception ex)
				{
					ResultJsonException = ex;
				}
			}

			if(Results != null)
				SingleResult = Results.FirstOrDefault();
		}

        public IList<T> Results { get; private set; }//This is where the list of Result fills up
		public Exception ResultJsonException { get; private set; }

        public T SingleResult { get; private set; }
	}

	public class MapRestResponse : RestResponse
	{
		public MapRestResponse() { }
		public MapRestResponse(IRestResponse other)
		{
			Content = other.Content;
			ContentEncoding = other.ContentEncoding;
			ContentLength = other.ContentLength;
			ContentType = other.ContentType;
			Cookies = other.Cookies;
			ErrorException = other.ErrorException;
			ErrorMessage = other.ErrorMessage;
			Headers = other.Headers;
			RawBytes = other.RawBytes;
			Request = other.Request;
			ResponseStatus = other.ResponseStatus;
			ResponseUri = other.ResponseUri;
			Server = other.Server;
			StatusCode = other.StatusCode;
			StatusDescription = other.StatusDescription;

			// With no content, ApiResponse stays null and no exception is recorded.
			if (Content != null)
			{
				try
				{
					ApiResponse = JsonConvert.DeserializeObject<MapApiResponseBody>(Content);

				}
				catch (Exception ex)
				{
					ResponseBodyJsonException = ex;
				}
			}
		}

		public MapApiResponseBody ApiResponse { get; private set; }

		public Exception ResponseBodyJsonException { get; private set; }
	}
}
