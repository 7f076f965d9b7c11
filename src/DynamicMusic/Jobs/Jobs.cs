// Imported by the dynamic music files; no job type is used yet.
namespace DynamicMusic.Jobs
{
}
