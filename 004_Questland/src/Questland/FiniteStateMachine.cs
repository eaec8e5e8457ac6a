using System;
using System.Collections.Generic;

namespace Questland
{
	/// <summary>
	/// A state machine driven by commands: each transition leads from a state, on a command, to the
	/// next state and runs its callback after the state has changed. A command with no transition
	/// from the current state changes nothing.
	/// </summary>
	public class FiniteStateMachine<TState, TCommand>
	{
		private struct StateCommand : IEquatable<StateCommand>
		{
			public readonly TState State;
			public readonly TCommand Command;

			public StateCommand(TState state, TCommand command)
			{
				State = state;
				Command = command;
			}

			public bool Equals(StateCommand other)
			{
				return EqualityComparer<TState>.Default.Equals(State, other.State)
					&& EqualityComparer<TCommand>.Default.Equals(Command, other.Command);
			}

			public override bool Equals(object obj)
			{
				return obj is StateCommand other && Equals(other);
			}

			public override int GetHashCode()
			{
				return EqualityComparer<TState>.Default.GetHashCode(State) * 397
					^ EqualityComparer<TCommand>.Default.GetHashCode(Command);
			}
		}

		private struct Transition
		{
			public TState Next;
			public Action Callback;
		}

		private readonly Dictionary<StateCommand, Transition> _transitions = new Dictionary<StateCommand, Transition>();

		/// <summary>The state the machine is in; set it to start the machine somewhere.</summary>
		public TState CurrentState { get; set; }

		protected void AddTransition(TState from, TCommand command, TState next, Action callback = null)
		{
			_transitions[new StateCommand(from, command)] = new Transition { Next = next, Callback = callback };
		}

		/// <summary>Applies the command; returns false when no transition takes it from the current state.</summary>
		public bool MoveNext(TCommand command)
		{
			Transition transition;
			if (!_transitions.TryGetValue(new StateCommand(CurrentState, command), out transition))
				return false;

			CurrentState = transition.Next;
			transition.Callback?.Invoke();
			return true;
		}
	}
}
