/*
 * Client-side proxy for a remote fundraiser catalog service. Each public operation passes its own
 * method name, read by reflection, together with its arguments to the inherited Invoke helper, and
 * returns whatever that helper yields. The operations cover catalog items, item pictures,
 * categories and category pictures, as well as service lifecycle calls such as opening, closing,
 * subscribing and status queries. The base class is given a callback object that receives service
 * events. The send-only subclass supplies itself as that callback because it has no separate
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using Talrelia.Data;


namespace Talrelia.Services
{
    /// <summary>
    /// The two type arguments pair the subscription contract with the callback contract that events
    /// arrive on. The parameterless constructor leaves setup to a later Initialize call, which the
    /// send-only subclass makes.
    /// </summary>
    public class FundraiserCatalogManagerServiceProxy : SubscriptionServiceProxyBase<IFundraiserCatalogManagerSubscriptionService, IFundraiserCatalogManagerServiceEvents>, IFundraiserCatalogManagerServiceProxy
    {
        public FundraiserCatalogManagerServiceProxy() : base() { }

        public FundraiserCatalogManagerServiceProxy(IFundraiserCatalogManagerServiceEvents callbackInstance, string endpointConfigurationName) : base(callbackInstance, endpointConfigurationName) { }

        /// <summary>
        /// The service path is appended to remoteAddress, so a remoteAddress of X becomes
        /// X/FundraiserCatalogManagerService. Callers therefore pass only the base address.
        /// </summary>
        public FundraiserCatalogManagerServiceProxy(IFundraiserCatalogManagerServiceEvents callbackInstance, string endpointConfigurationName, string remoteAddress)
            : base(callbackInstance, endpointConfigurationName, remoteAddress + "/FundraiserCatalogManagerService") { }


        /// <summary>
        /// MethodInfo.GetCurrentMethod().Name yields the name of the running method, here GetItems,
        /// so the string handed to Invoke always matches this method's name. Renaming any method in
        /// this class changes the operation name it sends, and every method below follows the same
        /// pattern.
        /// </summary>
        public List<FundraiserItem> GetItems()
        {
            return Invoke<List<FundraiserItem>>(MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Arguments go to Invoke in the same order as this method's parameters.
        /// </summary>
        public void UpdateItems(List<FundraiserItem> items)
        {
			Invoke(MethodInfo.GetCurrentMethod().Name, items);
        }

        public void DeleteItems(List<int> itemIds)
        {
            Invoke(MethodInfo.GetCurrentMethod().Name, itemIds);
        }

        public List<ItemPicture> GetItemPictures(int itemId)
        {
            return Invoke<List<ItemPicture>>(MethodInfo.GetCurrentMethod().Name, itemId);
        }

        public void UpdateItemPictures(List<ItemPicture> itemPictures)
        {
            Invoke(MethodInfo.GetCurrentMethod().Name, itemPictures);
        }

        public void DeleteItemPictures(List<ItemPicture> itemPictures)
        {
            Invoke(MethodInfo.GetCurrentMethod().Name, itemPictures);
        }

        public void ActivateItems(List<int> itemIds)
        {
            Invoke(MethodInfo.GetCurrentMethod().Name, itemIds);
        }

        public void DeactivateItems(List<int> itemIds)
        {
            Invoke(MethodInfo.GetCurrentMethod().Name, itemIds);
        }

        public void NotifyFundraiserActionChanged(FundraiserAction fundraiserAction)
        {
            Invoke(MethodInfo.GetCurrentMethod().Name, fundraiserAction);
        }
		
        /// <summary>
        /// Methods that return a value use the generic Invoke, whose type argument, here
        /// ServiceInitialisationStatus, fixes the result type.
        /// </summary>
        public ServiceInitialisationStatus GetServiceInitialisationStatus()
        {
			return Invoke<ServiceInitialisationStatus>(MethodInfo.GetCurrentMethod().Name);
        }
		
		public Version GetServiceVersion()
		{
            return Invoke<Version>(MethodInfo.GetCurrentMethod().Name);
		}
		
		public void SubscribeToOtherServices()
		{
			Invoke(MethodInfo.GetCurrentMethod().Name);
		}
		
		public void OpenService()
		{
			Invoke(MethodInfo.GetCurrentMethod().Name);
		}

		public void UnsubscribeAll()
		{
            Invoke(MethodInfo.GetCurrentMethod().Name);
		}
		
		public void CloseService()
		{
            Invoke(MethodInfo.GetCurrentMethod().Name);
		}

        #region IFundraiserCatalogManagerService Members


        public List<Category> GetCategories()
        {
            return Invoke<List<Category>>(MethodInfo.GetCurrentMethod().Name);
        }

        public void UpdateCategories(List<Category> categories)
        {
            Invoke(MethodInfo.GetCurrentMethod().Name, categories);
        }

        public void DeleteCategories(List<int> categoryIds)
        {
            Invoke(MethodInfo.GetCurrentMethod().Name, categoryIds);
        }

        public Picture GetCategoryPicture(int categoryId)
        {
            return Invoke<Picture>(MethodInfo.GetCurrentMethod().Name, categoryId);
        }

        /// <summary>
        /// picture is passed before categoryId, matching the parameter order. Swapping them would
        /// change what Invoke receives.
        /// </summary>
        public void UpdateCategoryPicture(Picture picture, int categoryId)
        {
            Invoke(MethodInfo.GetCurrentMethod().Name, picture, categoryId);
        }

        public void DeleteCategoryPicture(int categoryId)
        {
            Invoke(MethodInfo.GetCurrentMethod().Name, categoryId);
        }
        #endregion

        /// <summary>
        /// The base qualifier sends the call to the inherited Subscribe instead of back into this
        /// method.
        /// </summary>
        public void Subscribe(global::Talrelia.Services.FundraiserCatalogManagerSubscriptionTopics topic, string subscriberName)
        {
            base.Subscribe(topic, subscriberName);
        }
    }

    /// <summary>
    /// Implements the event contract only so that it can serve as its own callback object, letting
    /// a proxy be built from an endpoint name alone.
    /// </summary>
    public class FundraiserCatalogManagerServiceSendOnlyProxy : FundraiserCatalogManagerServiceProxy, IFundraiserCatalogManagerServiceEvents
    {
        /// <summary>
        /// The parameterless base constructor runs first. Initialize then supplies this object and
        /// the endpoint, because C# does not allow this to be used as an argument in a constructor
        /// initializer.
        /// </summary>
        public FundraiserCatalogManagerServiceSendOnlyProxy(string endpointConfigurationName)
        {
            Initialize(this, endpointConfigurationName);
        }

        /// <summary>
        /// Every event method here throws NotImplementedException, so an event delivered to this
        /// object raises that exception instead of being handled.
        /// </summary>
        public void ItemsUpdated(List<FundraiserItem> items)
        {
            throw new NotImplementedException();
        }

        public void ItemsDeleted(List<int> itemIds)
        {
            throw new NotImplementedException();
        }

        public void FundraiserCatalogManagerServiceReset(List<FundraiserItem> items)
        {
            throw new NotImplementedException();
        }

        public void ItemPicturesUpdated(List<ItemPicture> itemPictures)
        {
            throw new NotImplementedException();
        }

        public void ItemPicturesDeleted(List<ItemPicture> itemPictures)
        {
            throw new NotImplementedException();
        }

        public void ItemsActivated(List<int> itemIds)
        {
            throw new NotImplementedException();
        }

        public void ItemsDeactivated(List<int> itemIds)
        {
            throw new NotImplementedException();
        }

        public void CategoriesUpdated(List<Category> categories)
        {
            throw new NotImplementedException();
        }

        public void CategoriesDeleted(List<int> categoryIds)
        {
            throw new NotImplementedException();
        }

        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, String serviceName)
        {
            throw new NotImplementedException();
        }
    }
}
