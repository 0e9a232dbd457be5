/*
 * These tests cover DelegateGenerator.CreateEventHandlerMethod, which takes a delegate type, a
 * reflected method and a target, and returns a delegate of that type that calls the method on the
 * target. Each test looks up a private instance method of this fixture by name and asks for a
 * delegate of one of the nested delegate types. Tests marked ExpectedException(typeof(Exception))
 * need exactly System.Exception, because MSTest does not match derived exception types unless
 * AllowDerivedTypes is set. The cases cover parameter count, parameter contravariance, dropped
 * return values, target and argument passing, boxing, and return type covariance.
 */
using System;
using System.Reflection;
using EventLateBindingHelper;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace EventLateBindignHelper.Test
{
    [TestClass]
    public class MethodGenerator_TestFixture
    {
        /// <summary>
        /// Most tests use this delegate as the target shape: two parameters and a void return.
        /// </summary>
        private delegate void ClassicEvent(object sender, ClassicEventArgs e);

        private class ClassicEventArgs : EventArgs { }

        #region same signiture tests

        [TestMethod]
        public void CreateSameSigniture_Test()
        {
            string methodName = "MyCalssicMethod";

            // The test passes as long as creating the delegate does not throw; it never invokes
            // the delegate.
            CreateCalssicEventDelegate(methodName);
        }

        void MyCalssicMethod(object sender, ClassicEventArgs e) { }

        [TestMethod]
        [ExpectedException(typeof(Exception))]
        public void CreateDifferentParametersCount_Test()
        {
            string methodName = "MyOneParameterMethod";

            // The method has one parameter and ClassicEvent has two, so creating the delegate is
            // expected to throw.
            CreateCalssicEventDelegate(methodName);
        }

        void MyOneParameterMethod(object sender) { }

        #endregion

        #region contravariance tests

        [TestMethod]
        public void CreateSuperclassSigniture_Test()
        {
            string methodName = "MySuperclassMethod";

            // This is accepted because any ClassicEventArgs passed by the delegate is also an
            // EventArgs.
            CreateCalssicEventDelegate(methodName);
        }

        void MySuperclassMethod(object sender, EventArgs e) { }

        [TestMethod]
        [ExpectedException(typeof(Exception))]
        public void CreateSubclassSigniture_Test()
        {
            string methodName = "MySubcalssMethod";

            // The method's first parameter is string, narrower than the delegate's object sender,
            // so an arbitrary sender could not be passed and creation must throw.
            CreateCalssicEventDelegate(methodName);
        }

        void MySubcalssMethod(string s, ClassicEventArgs e) { }

        #endregion

        #region return statemet

        [TestMethod]
        public void DropUnnecessaryReturnValue_Test()
        {
            string methodName = "MyCalssicMethodWithReturn";

            // ClassicEvent returns void, so the object returned by the method has to be discarded
            // when the delegate is invoked.
            CreateCalssicEventDelegate(methodName)(this, new ClassicEventArgs());
        }

        object MyCalssicMethodWithReturn(object sender, ClassicEventArgs e) { return null; }

        #endregion

        #region invocation tests

        /// <summary>
        /// The object return lets the invocation tests read back what the bound method produced.
        /// </summary>
        delegate object ArgumentsReturningEventHandler(object sender, ClassicEventArgs e);

        /// <summary>
        /// The delegate must call the method on the given target, pass its arguments in order and
        /// hand back the method's return value.
        /// </summary>
        [TestMethod]
        public void InvokeOnTargetWithArguments_Test()
        {
            var target = new MethodGenerator_TestFixture();
            var e = new ClassicEventArgs();
            var d = (ArgumentsReturningEventHandler)DelegateGenerator.CreateEventHandlerMethod(typeof(ArgumentsReturningEventHandler), GetType().GetMethod("MyArgumentsReturningMethod", BindingFlags.NonPublic | BindingFlags.Instance), target);

            // The method returns { this, sender, e }. Comparing the first element with target
            // rather than with the running fixture shows that the call went to the given target.
            // CollectionAssert.AreEqual compares the elements in order.
            CollectionAssert.AreEqual(new object[] { target, "sender", e }, (object[])d("sender", e));
        }

        object MyArgumentsReturningMethod(object sender, EventArgs e) { return new object[] { this, sender, e }; }

        delegate object ValueTypeEventHandler(int value);

        /// <summary>
        /// A value type argument or return value must be boxed on its way to or from object.
        /// </summary>
        [TestMethod]
        public void BoxValueTypes_Test()
        {
            var d = (ValueTypeEventHandler)DelegateGenerator.CreateEventHandlerMethod(typeof(ValueTypeEventHandler), GetType().GetMethod("MyValueTypeMethod", BindingFlags.NonPublic | BindingFlags.Instance), this);

            // Tracing the call: 41 is boxed to object for the method, which returns (int)value + 1
            // = 42. That int is then boxed again to satisfy the delegate's object return.
            Assert.AreEqual(42, d(41));
        }

        int MyValueTypeMethod(object value) { return (int)value + 1; }

        #endregion

        #region covariance tests

        /// <summary>
        /// This delegate has no parameters, so the covariance tests vary only the return type.
        /// </summary>
        delegate DerivedResult BRetruningEventHandler( );

        class BaseResult { }

        class DerivedResult : BaseResult { }

        class LeafResult : DerivedResult { }

        [TestMethod]
        public void NormalRetrunValueTest_Test()
        {
            string methodName = "MyBReturningMehtod";

            CreateBRetruningDelegate(methodName);
        }

        DerivedResult MyBReturningMehtod() { return null; }

        [TestMethod]
        [ExpectedException(typeof(Exception))]
        public void SupercalssRetrunValueTest_Test()
        {
            string methodName = "MyAReturningMehtod";

            CreateBRetruningDelegate(methodName);
        }

        /// <summary>
        /// BaseResult is wider than the delegate's DerivedResult, and this case is expected to throw.
        /// </summary>
        BaseResult MyAReturningMehtod() { return null; }

        [TestMethod]
        public void SubcalssRetrunValueTest_Test()
        {
            string methodName = "MyCReturningMehtod";

            // LeafResult derives from DerivedResult, so its value can be returned wherever
            // DerivedResult is expected.
            CreateBRetruningDelegate(methodName);
        }

        /// <summary>
        /// LeafResult is narrower than DerivedResult, and this test expects the helper to accept it.
        /// </summary>
        LeafResult MyCReturningMehtod() { return null; }

        [TestMethod]
        [ExpectedException(typeof(Exception))]
        public void VoidRetrunValueTest_Test()
        {
            // object.IsAssignableFrom(typeof(void)) is true, yet a void method has no value to return.
            DelegateGenerator.CreateEventHandlerMethod(typeof(ArgumentsReturningEventHandler), GetType().GetMethod("MyCalssicMethod", BindingFlags.NonPublic | BindingFlags.Instance), this);
        }

        #endregion

        #region helper methods

        /// <summary>
        /// BindingFlags.NonPublic | Instance finds only this fixture's non-public instance methods,
        /// and each delegate is bound to this.
        /// </summary>
        private ClassicEvent CreateCalssicEventDelegate(string methodName)
        {

            return (ClassicEvent)DelegateGenerator.CreateEventHandlerMethod(typeof(ClassicEvent), GetType().GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance), this);
        }

        private void CreateBRetruningDelegate(string methodName)
        {
            var d = (BRetruningEventHandler)DelegateGenerator.CreateEventHandlerMethod(typeof(BRetruningEventHandler), GetType().GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance), this);
        }
        
        #endregion
    }
}
