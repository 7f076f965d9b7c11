// Imported by the XUi views; no type of it is used yet.
namespace XMLData
{
}
