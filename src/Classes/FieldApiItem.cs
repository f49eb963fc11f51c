/*
 * Loads one content item in a given culture and lists its properties as ContentFieldModel entries,
 * either all of them or those named in a comma-separated list. The controller creates it with a
 * language, calls Get, then reads ItemNotFound, FieldCount, ItemName and FieldList to choose a
 * response.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using EPiServer.Logging;
using LandaVel.Models;
using LandaVel.Extensions;

namespace LandaVel.Classes
{
	public class FieldApiItem
	{
		private IContent _content;

		protected IViewContentRetriever ViewContentRetriever;

		protected IPublishedStateAssessor PublishedStateAssessor;

		public string ItemName { get; set; }

		public int FieldCount { get; set; }

		public bool ItemNotFound { get; set; }

		public List<ContentFieldModel> FieldList { get; set; }

		private readonly CultureInfo _cultureInfo;

        public FieldApiItem(string language) : this(language, ServiceLocator.Current.GetInstance<IViewContentRetriever>(), ServiceLocator.Current.GetInstance<IPublishedStateAssessor>())
        {
            
        }

        public readonly ILogger Log = LogManager.GetLogger();

        public FieldApiItem(string language, IViewContentRetriever viewContentRetriever, IPublishedStateAssessor publishedStateAssessor)
		{
			_cultureInfo = new CultureInfo(language);
			ViewContentRetriever = viewContentRetriever;
			PublishedStateAssessor = publishedStateAssessor;
			FieldList = new List<ContentFieldModel>();
			FieldCount = 0;
		}

		public void Get(int itemId, string fieldName)
		{
			var contentReference = new ContentReference(itemId);

			try
			{
				// A load failure sets ItemNotFound so the controller can tell a missing item from
				// a missing field.
				_content = ViewContentRetriever.GetContent(contentReference, _cultureInfo);
			}
			catch (ContentNotFoundException e)
			{
				Log.Error($"(LandaVelAPI) Content with id {itemId} was not found or is not yet published.", e);
                ItemNotFound = true;
				return;
			}
			catch (NullReferenceException e)
			{
				Log.Error($"(LandaVelAPI) Content with id {itemId} and culture {_cultureInfo.Name} is null.", e);
                ItemNotFound = true;
                return;
			}

		    var isPublished = PublishedStateAssessor.IsPublished(_content, PagePublishedStatus.Published);


            // Unpublished or null content returns here with FieldCount 0 and ItemNotFound left
            // false.
            if (_content == null || !isPublished)
			{
				Log.Error($"(LandaVelAPI) Content with id {itemId} was not found or is not yet published.");
				return;
			}

			ItemName = _content.Name;

			// An empty or blank fieldName selects every property.
			if (string.IsNullOrWhiteSpace(fieldName))
			{
				GetFieldsList();
				return;
			}

			GetField(fieldName);
		}

		public void GetField(string fieldName)
		{
			FieldCount = 0;

			if (_content.Property.Count == 0)
			{
				return;
			}

			// Names match case-insensitively after trimming, so 'title, MainBody' picks Title and
			// MainBody. Results follow the item's property order, not the order in the list, and
			// the break below adds each property at most once even if its name is repeated.
			var fieldNameList = fieldName.Split(',');

			foreach (var field in _content.Property)
			{
				if (field?.Name == null)
				{
					continue;
				}

				foreach (var fName in fieldNameList)
				{
					if (string.Equals(field.Name, fName.Trim(), StringComparison.InvariantCultureIgnoreCase))
					{
						var model = new ContentFieldModel
						{
							FieldName = field.Name,
							FieldValue = field.GetApiValue(),
							FieldValueType = field.PropertyValueType.ToString(),
							FieldPropertyType = field.Type.ToString(),
							IsSystemField = !field.IsPropertyData
						};
						FieldList.Add(model);
						FieldCount++;
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Copies every named property, so FieldCount ends equal to the number of entries added to
		/// FieldList.
		/// </summary>
		public void GetFieldsList()
		{
			if (_content.Property.Count == 0)
			{
				return;
			}

			foreach (var field in _content.Property)
			{
				if (field?.Name == null)
				{
					continue;
				}

				var model = new ContentFieldModel
				{
					FieldName = field.Name,
					FieldValue = field.GetApiValue(),
					FieldValueType = field.PropertyValueType.ToString(),
					FieldPropertyType = field.Type.ToString(),
					IsSystemField = !field.IsPropertyData
				};
				FieldList.Add(model);
				FieldCount++;
			}
		}
	}
}
