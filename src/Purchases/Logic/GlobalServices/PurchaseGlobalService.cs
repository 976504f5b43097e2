/*
 * Takes an in-app store purchase through to granting content. Execute turns the client receipt
 * into an AbstractPurchase, looks up any stored Purchase with the same type and receipt data, and
 * hands both to Continue. Continue creates the record through ContinueFromStart when none exists.
 * It then acts on the record's status, calling the caller's buy callback to grant content and
 * AcknowledgeItem to confirm with the store. In Execute, a receipt tied to another user or a
 * failed store step ends in an exception. VerifySubscription separately refreshes or removes a
 * stored subscription according to the expiry the store reports.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Sellerix.Common;
using Sellerix.Purchases.Common.Models;
using Sellerix.Purchases.DAL.Models;
using Sellerix.Purchases.DAL.Repository;
using Sellerix.Purchases.Global.Common.Enums;
using Sellerix.Purchases.Web.Area.Areas.Purchase;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Sellerix.Purchases.Logic.GlobalServices
{
    public class PurchaseGlobalService
    {
        private readonly ILogger<PurchaseGlobalService> _logger;
        /// <summary>
        /// A snapshot is read per scope, so configuration changes reach the next request, and Value
        /// is passed whole to PurchaseLibrary.GetPurchase.
        /// </summary>
        private readonly IOptionsSnapshot<PurchasesConfiguration> _purchaseConfigs;
        private readonly IPurchaseRepository _purchaseRepository;
        private readonly ISubscriptionPurchaseRepository _subscriptionsPurchaseRepository;

        public PurchaseGlobalService(
            IOptionsSnapshot<PurchasesConfiguration> purchasesConfigs,
            IPurchaseRepository purchaseRepository,
            ISubscriptionPurchaseRepository subscriptionsPurchaseRepository,
            ILogger<PurchaseGlobalService> logger)
        {
            _purchaseConfigs = purchasesConfigs;
            _purchaseRepository = purchaseRepository;
            _subscriptionsPurchaseRepository = subscriptionsPurchaseRepository;
            _logger = logger;
        }

        /// <summary>
        /// The store product id is inAppPrefix joined to purchaseInAppId, e.g. "com.app." and
        /// "gems100" give "com.app.gems100". The price also goes in as an invariant-culture string,
        /// so 4.99f is "4.99" whatever the server locale. buy is the caller's grant callback and
        /// runs at most once per call.
        /// </summary>
        public void Execute(
            long userId,
            PurchaseSystemType clientPlatform,
            string receipt,
            string inAppPrefix,
            string purchaseInAppId,
            float purchasePrice,
            Func<bool> buy)
        {
            // Analyze receipt
            AbstractPurchase? abstractPurchase = PurchaseLibrary.GetPurchase(
                clientPlatform,
                receipt,
                inAppPrefix + purchaseInAppId,
                purchasePrice,
                purchasePrice.ToString(CultureInfo.InvariantCulture),
                LanguageCodeType.English,
                _purchaseConfigs.Value,
                _logger);

            if(abstractPurchase == null)
            {
                _logger.LogError("Purchase error: receipt=" + receipt);
                throw new Exception("Purchase error, abstract purchase is null");
            }

            // Matching on type plus receipt data means a receipt already seen is resumed from its
            // stored status, not started again.
            Purchase? purchase = _purchaseRepository.GetByTypeAndReceipt(
                abstractPurchase.PurchaseType,
                abstractPurchase.Data);

            // purchase used on current transaction
            if(purchase != null && purchase.UserId != userId)
            {
                throw new Exception($"Purchase {abstractPurchase.PurchaseType} error, used for another account id={purchase.UserId}, this account = {userId}, purchase id = {purchase.Id}");
            }

            // If this user's record is already BoughtAndResponseSended, the method returns without
            // granting or acknowledging again. Any other status, or no record, goes on to
            // Continue.
            if(purchase != null)
            {
                if(purchase.Status == PurchaseStatusType.BoughtAndResponseSended)
                {
                    _logger.LogWarning($"Purchase is not null and status is {purchase.Status}");
                    return;
                }
            }

            // purchase is passed by ref so ContinueFromStart can fill it with the newly created
            // record.
            if(!Continue(ref purchase, userId, abstractPurchase, buy))
            {
                throw new Exception($"Failed to Purchase inAppId={purchaseInAppId} purchaseType={abstractPurchase.PurchaseType}.");  
            }
        }

        // return true - OK, false - error, error throws and log codes
        public bool Continue(ref Purchase? purchase, long userId, AbstractPurchase abstractPurchase, Func<bool> buy)
        {
            // For a first-time receipt, the store purchase is verified and a record is created
            // with status BoughtAndResponseNotSended, so the switch below takes that branch. On
            // failure, purchase is still null, so the message shows an empty status followed by
            // the store logs.
            if(purchase == null)
            {
                if(!ContinueFromStart(ref purchase, userId, abstractPurchase, out List<string>? logs))
                {
                    throw new Exception(string.Format("Purchase {1} error, incorrect purchase status {0}. {2}", purchase?.Status, abstractPurchase.PurchaseType, logs != null ? string.Join("\n", logs) : string.Empty));
                }

                // On success the logs are written here. On failure ContinueFromStart has already
                // logged them and they go into the exception text.
                if(logs != null && _logger.IsEnabled(LogLevel.Information))
                {
                    _logger.LogInformation(string.Join("\n", logs));
                }
            }

            // OrderId is set from the stored record before any store call in the switch.
            abstractPurchase.OrderId = purchase.Id;

            // The status decides what is left to do. Bought needs FinalizeTxn, buy and
            // acknowledge; BoughtAndResponseNotSended needs buy and acknowledge;
            // BoughtAndResponseSended needs only acknowledge. PurchaseSended and any other value
            // throw.
            switch(purchase.Status)
            {
                // check purchase, set status BoughtAndResponseSended
                case PurchaseStatusType.Bought:
                    {
                        // The store transaction is finalized before content is granted, so a
                        // failure in FinalizeTxn leaves nothing granted with the status unchanged.
                        string extTransactionId;
                        string response;

                        if(!abstractPurchase.FinalizeTxn(out extTransactionId, out response))
                        {
                            throw new Exception(string.Format("Purchase {1} error. Cannot FinalizeTxn(). For status={3}, failed to add resources for package id={0}, user={2}.", abstractPurchase.PackageId, abstractPurchase.PurchaseType, userId, purchase.Status));
                        }

                        if(!buy())
                        {
                            throw new Exception(string.Format("Purchase {1} error. Cannot Buy(). For status={3}, failed to add resources for package id={0}, user={2}.", abstractPurchase.PackageId, abstractPurchase.PurchaseType, userId, purchase.Status));
                        }

                        _logger.LogWarning("Buy resourcePackage={0} on status={1}, transactionId={2}", abstractPurchase.PackageId, purchase.Status, extTransactionId);

                        // The status and response change only on the entity object; this method
                        // makes no repository call to save them.
                        purchase.Status = PurchaseStatusType.BoughtAndResponseSended;
                        // Earlier responses are kept, with a blank line before the new one: "A"
                        // then "B" gives "A\r\n\r\nB". An empty previous response is simply
                        // replaced.
                        purchase.Response = string.IsNullOrEmpty(purchase.Response) ? response : purchase.Response + "\r\n\r\n" + response;

                        // The status is already BoughtAndResponseSended and content already
                        // granted when acknowledgement fails, so the exception message reports
                        // that status.
                        if(!abstractPurchase.AcknowledgeItem())
                        {
                            throw new Exception(string.Format("Purchase {1} error. Cannot AcknowledgeItem() for package id={0}, user={2}, purchase status={3}.", abstractPurchase.PackageId, abstractPurchase.PurchaseType, userId, purchase.Status));
                        }

                        return true;
                    }

                // check purchase, set status BoughtAndResponseSended
                case PurchaseStatusType.BoughtAndResponseNotSended:
                    {
                        if(!buy())
                        {
                            throw new Exception(string.Format("Purchase {1} error. Cannot Buy(). For status={3}, failed to add resources for package id={0}, user={2}.", abstractPurchase.PackageId, abstractPurchase.PurchaseType, userId, purchase.Status));
                        }

                        _logger.LogWarning("Buy resourcePackage={0} on status={1}", abstractPurchase.PackageId, purchase.Status);

                        purchase.Status = PurchaseStatusType.BoughtAndResponseSended;
                        if(!abstractPurchase.AcknowledgeItem())
                        {
                            throw new Exception(string.Format("Purchase {1} error. Cannot AcknowledgeItem() for package id={0}, user={2}, purchase status={3}.", abstractPurchase.PackageId, abstractPurchase.PurchaseType, userId, purchase.Status));
                        }

                        return true;
                    }

                case PurchaseStatusType.BoughtAndResponseSended:
                    {
                        // From Execute this branch is never reached, because that status returns
                        // early. It runs only when Continue is called directly, and it grants
                        // nothing again.
                        if(!abstractPurchase.AcknowledgeItem())
                        {
                            throw new Exception(string.Format("Purchase {1} error. Cannot AcknowledgeItem() for package id={0}, user={2}.", abstractPurchase.PackageId, abstractPurchase.PurchaseType, userId));
                        }
                        return true;
                    }

                default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }

                // Case order in a switch has no effect. This status gets its own message, while
                // unnamed values fall to default.
                case PurchaseStatusType.PurchaseSended:
                    {
                        throw new Exception(string.Format("Purchase {1} error, incorrect purchase status {0}.", purchase.Status, abstractPurchase.PurchaseType));
                    }
            }
        }

        public bool ContinueFromStart(ref Purchase? purchase, long userId, AbstractPurchase abstractPurchase, out List<string>? logs)
        {
            // PurchaseItem checks the purchase with the store and yields its transaction id and
            // response. On failure purchase is left as passed in and false is returned.
            if(!abstractPurchase.PurchaseItem(out logs, out string extTransactionId, out string response))
            {
                if(logs != null)
                {
                    _logger.LogInformation(string.Join("\n", logs));
                }

                return false;
            }

            purchase = Create(userId, abstractPurchase, extTransactionId, response);
            return true;
        }

        /// <summary>
        /// Returns false only when the store check fails, with the logs handed back to the caller.
        /// An expired subscription is removed yet still returns true, so callers compare
        /// expiredDate to tell the cases apart.
        /// </summary>
        public bool VerifySubscription(SubscriptionPurchase subscriptionPurchase, AbstractPurchase abstractPurchase, out DateTime expiredDate, out List<string>? logs)
        {
            if(!abstractPurchase.SubscriptionItem(out logs, out expiredDate, out _))
            {
                return false;
            }

            // For example, an expiry an hour ago removes the record, while one an hour ahead keeps
            // it and refreshes its stored expiry.
            if(expiredDate < DateTime.UtcNow)
            {
                _subscriptionsPurchaseRepository.Remove(subscriptionPurchase);
            }
            else
            {
                // The expiry is kept as whole seconds since CustomDate's reference date in an int.
                // It is assigned only when it differs, and nothing here saves it.
                int expiredAt = CustomDate.SecondsSinceReferenceDate(expiredDate);
                if(subscriptionPurchase.ExpiredAt != expiredAt)
                {
                    subscriptionPurchase.ExpiredAt = expiredAt;
                }
            }

            return true;
        }

        /// <summary>
        /// Every new record starts at BoughtAndResponseNotSended. The purchase type is stored as a
        /// short, an empty string goes in the slot after the package id, and CustomDate.Now is the
        /// timestamp.
        /// </summary>
        private Purchase Create(long userId, AbstractPurchase abstractPurchase, string transactionId, string response)
        {
            return _purchaseRepository.Create(
                userId,
                (short)abstractPurchase.PurchaseType,
                PurchaseStatusType.BoughtAndResponseNotSended,
                abstractPurchase.Data,
                transactionId,
                response,
                abstractPurchase.PackageId,
                string.Empty,
                abstractPurchase.Price,
                abstractPurchase.FullPrice,
                CustomDate.Now);
        }
    }
}
