// Stands in for office.dll's contact card (Microsoft.Office.Core.IMsoContactCard): the card Outlook
// shows for a person, with the address it was opened for and the item it belongs to.
namespace Microsoft.Office.Core
{
    public enum MsoContactCardAddressType
    {
        msoContactCardAddressTypeUnknown = 0,
        msoContactCardAddressTypeOutlook = 1,
        msoContactCardAddressTypeSMTP = 2,
        msoContactCardAddressTypeIM = 3
    }

    public enum MsoContactCardType
    {
        msoContactCardTypeEnterpriseContact = 0,
        msoContactCardTypePersonalContact = 1,
        msoContactCardTypeUnknownContact = 2,
        msoContactCardTypeEnterpriseGroup = 3,
        msoContactCardTypePersonalDistributionList = 4
    }

    public interface IMsoContactCard
    {
        string Address { get; }

        MsoContactCardAddressType AddressType { get; }

        MsoContactCardType CardType { get; }

        object Parent { get; }
    }
}
