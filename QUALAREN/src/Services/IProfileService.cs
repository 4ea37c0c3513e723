/*
 * Read-only profile and billing plan data and an updating flag, a PromotionOpen call, and events
 * for billing plan changes and for the profile update's start, completion and change.
 */
using System;

namespace QUALAREN.Services
{
    public interface IProfileService
    {
        ProfileInfo ProfileInfo { get; }

        BillingPlanInfo BillingPlanInfo { get; }

        bool IsBillingInfoUpdating { get; }

        void PromotionOpen();

        event EventHandler BillingPlanInfoChanged;

        event EventHandler ProfileInfoUpdateStarted;

        event EventHandler ProfileInfoUpdateCompleted;

        event EventHandler ProfileInfoChanged;
    }
}
