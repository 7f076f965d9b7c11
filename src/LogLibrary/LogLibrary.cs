// Imported by the dynamic music files; the global Log serves them.
namespace LogLibrary
{
}
