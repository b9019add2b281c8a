namespace RoboCritters.OtherClasses {
	//Set of static functions that stand in for the Console class and write nothing
	public class Console {
		/// <summary>
		/// An unqualified Console inside this namespace binds here, not System.Console, so output
		/// is dropped.
		/// </summary>
		public static void WriteLine(string str) {
        }

		public static void WriteLine(object str) {
        }
	}
}
