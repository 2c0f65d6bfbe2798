/*
 * Declares the WCF contracts for the fundraiser catalog: operations on items, item pictures,
 * categories and category pictures, the one-way events that report changes, and a subscription
 * contract joining both. IFundraiserCatalogManagerSubscriptionService adds ISubscriptionService
 * and IServiceStatus and names IFundraiserCatalogManagerServiceEvents as its callback contract.
 * Each of the nine events has a topic of the same name in
 * FundraiserCatalogManagerSubscriptionTopics, which a client passes to the one-way Subscribe along
 * with its subscriber name.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Talrelia.Data;

namespace Talrelia.Services
{
    [ServiceContract]
    public interface IFundraiserCatalogManagerService
    {
        [OperationContract]
        List<FundraiserItem> GetItems();

        /// <summary>
        /// Items are updated as whole objects but deleted, activated and deactivated by int id
        /// lists.
        /// </summary>
        [OperationContract]
        void UpdateItems(List<FundraiserItem> items);

        [OperationContract]
        void DeleteItems(List<int> itemIds);

        [OperationContract]
        List<ItemPicture> GetItemPictures(int itemId);

        [OperationContract]
        void UpdateItemPictures(List<ItemPicture> itemPictures);

        /// <summary>
        /// Unlike items and categories, pictures are deleted by passing the ItemPicture objects,
        /// not ids.
        /// </summary>
        [OperationContract]
        void DeleteItemPictures(List<ItemPicture> itemPictures);

        [OperationContract]
        void ActivateItems(List<int> itemIds);

        [OperationContract]
        void DeactivateItems(List<int> itemIds);

        [OperationContract]
        void NotifyFundraiserActionChanged(FundraiserAction fundraiserAction);

        [OperationContract]
        List<Category> GetCategories();

        [OperationContract]
        void UpdateCategories(List<Category> categories);

        [OperationContract]
        void DeleteCategories(List<int> categoryIds);

        [OperationContract]
        Picture GetCategoryPicture(int categoryId);

        /// <summary>
        /// Category pictures are addressed by category id alone, one picture per category in this
        /// contract.
        /// </summary>
        [OperationContract]
        void UpdateCategoryPicture(Picture picture, int categoryId);

        [OperationContract]
        void DeleteCategoryPicture(int categoryId);
    }

    [ServiceContract]
    public interface IFundraiserCatalogManagerServiceEvents : IServiceStatusEvents
    {
        [OperationContract(IsOneWay = true)]
        void ItemsUpdated(List<FundraiserItem> items);

        [OperationContract(IsOneWay = true)]
        void ItemsDeleted(List<int> itemIds);

        /// <summary>
        /// Carries a full item list, unlike the other events, which carry only the changed items or
        /// ids.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void FundraiserCatalogManagerServiceReset(List<FundraiserItem> items);

        [OperationContract(IsOneWay = true)]
        void ItemPicturesUpdated(List<ItemPicture> itemPictures);

        [OperationContract(IsOneWay = true)]
        void ItemPicturesDeleted(List<ItemPicture> itemPictures);

        [OperationContract(IsOneWay = true)]
        void ItemsActivated(List<int> itemIds);

        [OperationContract(IsOneWay = true)]
        void ItemsDeactivated(List<int> itemIds);

        [OperationContract(IsOneWay = true)]
        void CategoriesUpdated(List<Category> categories);

        [OperationContract(IsOneWay = true)]
        void CategoriesDeleted(List<int> categoryIds);
    }

    [ServiceContract(CallbackContract = typeof(IFundraiserCatalogManagerServiceEvents))]
    public interface IFundraiserCatalogManagerSubscriptionService : IFundraiserCatalogManagerService, ISubscriptionService, IServiceStatus
    {
        [OperationContract(IsOneWay = true)]
        void Subscribe(FundraiserCatalogManagerSubscriptionTopics topic, string subscriberName);
    }

    /// <summary>
    /// Topic names mirror the event names one to one, so a new event needs a matching topic here.
    /// </summary>
    public enum FundraiserCatalogManagerSubscriptionTopics
    {
        ItemsUpdated,
        ItemsDeleted,
        FundraiserCatalogManagerServiceReset,
        ItemPicturesUpdated,
        ItemPicturesDeleted,
        ItemsActivated,
        ItemsDeactivated,
        CategoriesUpdated,
        CategoriesDeleted
    }
}
