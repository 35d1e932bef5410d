/*
 * Callback types that clean up or create objects, fill a ref array of a given size, and test
 * sample rate support.
 */
namespace SoundEngine3.DataTypes
{
    public delegate void EventOnObjectCleanUp<T>(T objectToCleanUp) where T : class;
    public delegate T EventOnObjectCreated<T>() where T : class;
    public delegate void EventOnObjectsCreated<T>(ref T array, int arraySize) where T : class;
    public delegate bool SampleRateSupportTest(int sampleRate);
}
