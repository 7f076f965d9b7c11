// Imported by GenerationManager; no type of it is used yet.
namespace WorldGenerationEngine.Prefabs
{
}
