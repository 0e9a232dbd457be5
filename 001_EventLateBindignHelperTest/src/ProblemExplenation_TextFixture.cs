using System;
using EventLateBindingHelper;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Reflection;

namespace EventLateBindignHelper.Test
{
	[TestClass]
	public class ProblemExplenation_TextFixture
	{
		void ATakingMethod(ParentArgument argument) { }
		void BTakingMethod(ChildArgument argument) { }

		[TestMethod]
		public void RegisterByCode_Test()
		{
			var publiser = new EventPublisher();

			publiser.EventPublished += BTakingMethod;
			// ATakingMethod binds because its ParentArgument parameter accepts the ChildArgument
			// the delegate passes, so this variance works only when the delegate type is known at
			// compile time.
			publiser.EventPublished += ATakingMethod;
		}


		[TestMethod]
		public void RegisterByCode_DetailedDelegates_Test()
		{
			var publiser = new EventPublisher();

			publiser.EventPublished += new MyDelegateTakingB( BTakingMethod );
			publiser.EventPublished += new MyDelegateTakingB( ATakingMethod  );
		}

        //problem is here
        //here you want to attach an event using reflection but you don't know signiture at the compile time so you assign it an object type
        //and because you don't know the method name at the compile time 
        //its impossible to find the appropriate signiture and as you can see you get an runtime exception

		[TestMethod]
        public void LateBindingWithSameSigniture_Test()
        {
			var publiser = new EventPublisher();
            var eventInfo = publiser.GetType().GetEvent("EventPublished");

            eventInfo.AddEventHandler(publiser, new MyDelegateTakingB(BTakingMethod));

			publiser.Invoke();
        }

        //here is the situation that can not be used because the extensibility 

		[TestMethod]
        public void LateBindingWithSameSigniture2_Test()
        {
			var publiser = new EventPublisher();
            var eventInfo = publiser.GetType().GetEvent("EventPublished");

            // Name lookup against the event's own delegate type, so the method's signature must be
            // found from the name alone.
            Delegate d= Delegate.CreateDelegate(eventInfo.EventHandlerType, this, "BTakingMethod");

            eventInfo.AddEventHandler(publiser, d);

			publiser.Invoke();
        }

		[TestMethod]
        public void LateBindingWithDifferentSigniture_Test()
        {
			var publiser = new EventPublisher();
            
            var eventInfo = publiser.GetType().GetEvent("EventPublished");

            // Compiles because C# converts a method taking ParentArgument to MyDelegateTakingB, so
            // the delegate already has the event's exact type.
            eventInfo.AddEventHandler(publiser, new MyDelegateTakingB(ATakingMethod));

			publiser.Invoke();
        }

		[TestMethod]
		[ExpectedException(typeof(ArgumentException))]
		public void LateBindingWithDifferentSigniture1_Test()
		{
			var publiser = new EventPublisher();
			
			var eventInfo = publiser.GetType().GetEvent("EventPublished");

			// Fails at run time: the event's add accessor needs a MyDelegateTakingB, and a
			// MyDelegateTakingA instance is a different delegate type even though ATakingMethod
			// fits both.
			eventInfo.AddEventHandler(publiser, new MyDelegateTakingA(ATakingMethod));

			publiser.Invoke();
		}

		[TestMethod]
		[ExpectedException(typeof(ArgumentException))]
        public void LateBindingWithDifferentSigniture2_Test()
        {
			var publiser = new EventPublisher();
            
            var eventInfo = publiser.GetType().GetEvent("EventPublished");

            Delegate d = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, "ATakingMethod");

            eventInfo.AddEventHandler(publiser, d);

			publiser.Invoke();
        }

        //the same problem here; you want to late bind the event so you need to find its delegate inofo , you can not use the
        //well known static type here and because you find the signiture type dynamically you need to cast the delegate manually
        //as you can see in the following fails

		[TestMethod]
		[ExpectedException(typeof(ArgumentException))]
		public void LateBindingWithDifferentSigniture3_Test()
		{
			var publiser = new EventPublisher();

			var eventInfo = publiser.GetType().GetEvent("EventPublished");

			// Creating the delegate succeeds; the failure comes on the next call, where its type
			// must equal the event's type.
			Delegate d = Delegate.CreateDelegate(typeof(MyDelegateTakingA), this, "ATakingMethod");


			// Delegates are not converted between types here, so this fails just as passing a
			// MyDelegateTakingA directly does.
			eventInfo.AddEventHandler(publiser, d);

			publiser.Invoke();
		}

		[TestMethod]
		[ExpectedException(typeof(ArgumentException))]
		public void LateBindingWithDifferentSigniture4_Test()
		{
			var publiser = new EventPublisher();
			
			var eventInfo = publiser.GetType().GetEvent("EventPublished");
			
			Delegate d = Delegate.CreateDelegate(typeof(MyDelegateTakingB), this, "ATakingMethod");


			eventInfo.AddEventHandler(publiser, d);

			publiser.Invoke();
		}

		[TestMethod]
        public void LateBindingWithDifferentSigniture_WithUtility_Test()
        {
			var publiser = new EventPublisher();
			
			var eventInfo = publiser.GetType().GetEvent("EventPublished");

			// The helper gets the event's type and the target method separately. NonPublic |
			// Instance is required because ATakingMethod is a private instance method, and
			// GetMethod returns null without those flags.
			Delegate d = DelegateGenerator.CreateEventHandlerMethod(eventInfo.EventHandlerType, GetType().GetMethod("ATakingMethod" , BindingFlags.NonPublic | BindingFlags.Instance), this);
			

            eventInfo.AddEventHandler(publiser, d);

			publiser.Invoke();
        }


	}

	class EventPublisher
	{
		public event MyDelegateTakingB EventPublished;

		public void Invoke()
		{
			// With no subscribers the event field is null, so raising it unchecked would throw
			// NullReferenceException.
			if (EventPublished != null)
			{
				// Always passes a ChildArgument, so a handler declared for ParentArgument still
				// receives a valid object.
				EventPublished(new ChildArgument());
			}
		}
	}

	class ParentArgument { }
	class ChildArgument : ParentArgument { }

	delegate void MyDelegateTakingA(ParentArgument argument);
	delegate void MyDelegateTakingB(ChildArgument argument);
}
