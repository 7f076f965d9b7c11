// Imported by the HUD; no type of it is used yet.
namespace XMLData.Item
{
}
