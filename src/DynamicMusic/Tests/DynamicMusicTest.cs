/*
 * Manual test hooks that create one static object on the first call and call Update on it every
 * time. Each call then logs its string form, so repeated calls show how one object's state
 * changes.
 */
using DynamicMusic.Factories;
using LogLibrary;


namespace DynamicMusic.Tests
{
    public class DayTimeTrackerTest
    {
        public static DayTimeTracker testObject;

        public static void RunTest()
        {
            if(testObject == null)
            {
                testObject = DynamicMusicComponentFactory.CreateDayTimeTracker();
            }

            testObject.Update();

            Log.Out(testObject.ToString());
        }


    }

    public class MusicPlayArbiterTest
    {
        static MusicPlayArbiter testObject;

        public static void RunTest()
        {
            if (testObject == null)
            {
                // Built directly rather than through the factory, which would also just call this
                // constructor.
                testObject = new MusicPlayArbiter();
            }

            testObject.Update();


            Log.Out(testObject.ToString());
        }
    }
}
