/*
 * Billing notice levels; None is zero, the default value.
 */
namespace QUALAREN.DataTypes
{
    public enum BillingNotificationType
    {
        None,

        DialogOptional,

        Dialog
    }
}
