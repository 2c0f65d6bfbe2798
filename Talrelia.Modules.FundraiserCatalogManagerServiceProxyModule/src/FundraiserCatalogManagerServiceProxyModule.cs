/*
 * Stands between the client and a remote duplex catalog service: outgoing calls go through a
 * proxy, and incoming callbacks are turned into event-aggregator events. The proxy is built only
 * when an EndpointAddressChangedEvent brings a non-empty address. Until then _proxy is null and
 * every service method throws. Each address change tears down the old proxy before it subscribes a
 * new one to nine callback topics. Callbacks are queued onto the dispatcher captured at
 * construction, so subscribers run on that thread rather than the service's callback thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Microsoft.Practices.Composite.Events;
using Talrelia.Services;
using Talrelia.ServiceModel;
using Talrelia.Data;
using System.Windows.Threading;

namespace Talrelia.Modules
{
    /// <summary>
    /// WCF dispatches callbacks to this instance one at a time. Each callback only queues work with
    /// BeginInvoke, so it returns without waiting for subscribers.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Single)]
    public class FundraiserCatalogManagerServiceProxyModule : IFundraiserCatalogManagerService, IFundraiserCatalogManagerServiceEvents, IServiceStatusEvents, IDisposable
    {
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Null until the first non-empty endpoint address arrives. It is replaced on every address
        /// change.
        /// </summary>
        private FundraiserCatalogManagerServiceProxy _proxy;

        private Dispatcher _dispatcher;

        #region constructor and dispose
        public FundraiserCatalogManagerServiceProxyModule(IEventAggregator eventAggregator)
        {
            // CurrentDispatcher belongs to the constructing thread, so the module must be resolved
            // on the UI thread for published events to reach subscribers there.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _eventAggregator = eventAggregator;
            // The module gets no proxy until this event fires, which makes the subscription the
            // only path to a working service.
            _eventAggregator.GetEvent<EndpointAddressChangedEvent>().Subscribe(EndpointAddressChanged);
        }

        /// <summary>
        /// Closes the proxy without the topic unsubscription that CloseProxy performs, and leaves
        /// _proxy assigned.
        /// </summary>
        public void Dispose()
        {
            if (_proxy != null)
            {
                _proxy.Close();
            }
        }
        #endregion

        #region Service

        /// <summary>
        /// Each service method forwards synchronously to the current proxy and returns its result
        /// unchanged. If no endpoint address has been set, or the last one was empty, _proxy is
        /// null and the call throws NullReferenceException.
        /// </summary>
        public List<FundraiserItem> GetItems()
        {
            return _proxy.GetItems();
        }

        public void UpdateItems(List<FundraiserItem> items)
        {
            _proxy.UpdateItems(items);
        }

        public void DeleteItems(List<int> itemIds)
        {
            _proxy.DeleteItems(itemIds);
        }

        public List<ItemPicture> GetItemPictures(int itemId)
        {
            return _proxy.GetItemPictures(itemId);
        }

        public void UpdateItemPictures(List<ItemPicture> itemPicture)
        {
            _proxy.UpdateItemPictures(itemPicture);
        }

        public void DeleteItemPictures(List<ItemPicture> itemPicture)
        {
            _proxy.DeleteItemPictures(itemPicture);
        }

        public void ActivateItems(List<int> itemIds)
        {
            _proxy.ActivateItems(itemIds);
        }

        public void DeactivateItems(List<int> itemIds)
        {
            _proxy.DeactivateItems(itemIds);
        }

        public List<Category> GetCategories()
        {
            return _proxy.GetCategories();
        }

        public void UpdateCategories(List<Category> categories)
        {
            _proxy.UpdateCategories(categories);
        }

        public void DeleteCategories(List<int> categorieIds)
        {
            _proxy.DeleteCategories(categorieIds);
        }

        public void NotifyFundraiserActionChanged(FundraiserAction fundraiserAction)
        {
            _proxy.NotifyFundraiserActionChanged(fundraiserAction);
        }

        public Picture GetCategoryPicture(int categoryId)
        {
            return _proxy.GetCategoryPicture(categoryId);
        }

        public void UpdateCategoryPicture(Picture picture, int categoryId)
        {
            _proxy.UpdateCategoryPicture(picture, categoryId);
        }

        public void DeleteCategoryPicture(int categoryId)
        {
            _proxy.DeleteCategoryPicture(categoryId);
        }

        #endregion

        #region CallBack
        /// <summary>
        /// Both status and serviceName are ignored. Any status change publishes ServicesOpenedEvent
        /// with a null payload.
        /// </summary>
        public void ServiceInitialisationStatusChanged(ServiceInitialisationStatus status, string serviceName)
        {
            _dispatcher.BeginInvoke((Action)(() =>
            {
                _eventAggregator.GetEvent<ServicesOpenedEvent>().Publish(null);
            }));
        }

        /// <summary>
        /// Every callback follows the same pattern: the lambda captures the received list reference
        /// and publishes it later on the dispatcher thread. Callbacks queued at the same priority
        /// are published in arrival order.
        /// </summary>
        public void ItemsUpdated(List<FundraiserItem> items)
        {
            _dispatcher.BeginInvoke((Action)(() =>
            {
                _eventAggregator.GetEvent<ItemsUpdatedEvent>().Publish(items);
            }));
        }

        public void ItemsDeleted(List<int> itemIds)
        {
            _dispatcher.BeginInvoke((Action)(() =>
            {
                _eventAggregator.GetEvent<ItemsDeletedEvent>().Publish(itemIds);
            }));
        }

        /// <summary>
        /// A reset arrives with a list of items and is forwarded as-is, so subscribers receive
        /// exactly what the service sent.
        /// </summary>
        public void FundraiserCatalogManagerServiceReset(List<FundraiserItem> items)
        {
            _dispatcher.BeginInvoke((Action)(() =>
            {
                _eventAggregator.GetEvent<FundraiserCatalogManagerServiceResetEvent>().Publish(items);
            }));
        }

        public void ItemPicturesUpdated(List<ItemPicture> itemPictures)
        {
            _dispatcher.BeginInvoke((Action)(() =>
            {
                _eventAggregator.GetEvent<ItemPicturesUpdatedEvent>().Publish(itemPictures);
            }));
        }

        public void ItemPicturesDeleted(List<ItemPicture> itemPictures)
        {
            _dispatcher.BeginInvoke((Action)(() =>
            {
                _eventAggregator.GetEvent<ItemPicturesDeletedEvent>().Publish(itemPictures);
            }));
        }

        public void ItemsActivated(List<int> itemIds)
        {
            _dispatcher.BeginInvoke((Action)(() =>
            {
                _eventAggregator.GetEvent<ItemsActivatedEvent>().Publish(itemIds);
            }));
        }

        public void ItemsDeactivated(List<int> itemIds)
        {
            _dispatcher.BeginInvoke((Action)(() =>
            {
                _eventAggregator.GetEvent<ItemsDeactivatedEvent>().Publish(itemIds);
            }));
        }

        public void CategoriesUpdated(List<Category> categories)
        {
            _dispatcher.BeginInvoke((Action)(() =>
            {
                _eventAggregator.GetEvent<CategoriesUpdatedEvent>().Publish(categories);
            }));
        }

        /// <summary>
        /// The payload holds ids only, so subscribers must match them against categories they
        /// already hold.
        /// </summary>
        public void CategoriesDeleted(List<int> categoryIds)
        {
            _dispatcher.BeginInvoke((Action)(() =>
            {
                _eventAggregator.GetEvent<CategoriesDeletedEvent>().Publish(categoryIds);
            }));
        }

        #endregion

        #region private helpers
        /// <summary>
        /// The proxy receives this instance as its callback target and a configuration name, so the
        /// binding comes from the client configuration and only the address is supplied here. All
        /// nine topics are subscribed under the class name
        /// "FundraiserCatalogManagerServiceProxyModule". Any topic left out here would never fire
        /// its matching callback.
        /// </summary>
        private void CreateProxy(string endpointAddress)
        {
            Talrelia.Diagnostics.Log.Info("FundraiserCatalogManagerServiceProxyModule - CreateProxy " + endpointAddress);
            _proxy = new FundraiserCatalogManagerServiceProxy(this, "FundraiserCatalogManagerServiceClient", endpointAddress);
            _proxy.Subscribe(FundraiserCatalogManagerSubscriptionTopics.ItemsUpdated, this.GetType().Name);
            _proxy.Subscribe(FundraiserCatalogManagerSubscriptionTopics.ItemsDeleted, this.GetType().Name);
            _proxy.Subscribe(FundraiserCatalogManagerSubscriptionTopics.FundraiserCatalogManagerServiceReset, this.GetType().Name);
            _proxy.Subscribe(FundraiserCatalogManagerSubscriptionTopics.ItemPicturesUpdated, this.GetType().Name);
            _proxy.Subscribe(FundraiserCatalogManagerSubscriptionTopics.ItemPicturesDeleted, this.GetType().Name);
            _proxy.Subscribe(FundraiserCatalogManagerSubscriptionTopics.ItemsActivated, this.GetType().Name);
            _proxy.Subscribe(FundraiserCatalogManagerSubscriptionTopics.ItemsDeactivated, this.GetType().Name);
            _proxy.Subscribe(FundraiserCatalogManagerSubscriptionTopics.CategoriesUpdated, this.GetType().Name);
            _proxy.Subscribe(FundraiserCatalogManagerSubscriptionTopics.CategoriesDeleted, this.GetType().Name);
            Talrelia.Diagnostics.Log.Info("FundraiserCatalogManagerServiceProxyModule - CreateProxy finished");
        }

        /// <summary>
        /// Setting the field to null makes repeated calls do nothing, and it makes service calls
        /// fail until a new proxy exists.
        /// </summary>
        private void CloseProxy()
        {
            if (_proxy != null)
            {
                _proxy.UnsubscribeFromAllTopicsAndDispose();
                _proxy = null;
            }
        }

        private void EndpointAddressChanged(string newAddress)
        {
            // Closing first stops callbacks from the old endpoint before the new proxy subscribes.
            // A null or empty address leaves the module with no proxy.
            CloseProxy();
            if (!string.IsNullOrEmpty(newAddress))
            {
                CreateProxy("net.tcp://" + newAddress);
            }
        }
        #endregion

    }
}
