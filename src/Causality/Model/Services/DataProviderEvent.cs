/*
 * Callback signature that receives the data provider raising the event.
 */
namespace Causality.Model.Services
{
    public delegate void DataProviderEvent(IGameDataProvider dataProvider);
}
