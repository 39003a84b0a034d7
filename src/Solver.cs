/*
 * Finds a move sequence that clears a level by iterative deepening. Solve runs a depth-first
 * search with limits 1, 2 and so on, up to the length of the level's stored solution. It stops at
 * the first depth that yields a state whose ToGenerate list is empty. Each State copies its
 * parent's level, applies one move through LevelManager and links back to its parent, so the
 * answer is rebuilt by walking the previous links.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Solver
{
	static Solver _I;

	public Solver()
	{
	}

	static Solver I
	{
		get
		{
			if( _I == null )
				_I = new Solver();
			return _I;
		}
	}

	public static List<Move> Solve( Level l )
	{
		State s = new State(l);
		State res = null;

		// If no depth up to l.solution.Count succeeds, res stays null and an empty list is
		// returned.
		for( int n=1; res == null && n<=(l.solution.Count); ++n ){
			Console.WriteLine("n=" + n + " / "+(l.solution.Count));
			Dictionary<State, int> dict = new Dictionary<State, int>();
			res = I.solveStateDFS(s, 0, n, dict);
		}

		List<Move> L = new List<Move>();
		// The root state has no move, so it is skipped; the list is built goal-first and then
		// reversed.
		for(;res != null; res = res.previous){
			if( res.move != null ){
				L.Add(res.move);
			}
		}
		L.Reverse();
		return L;
	}

	State solveStateDFS( State s, int step, int max, Dictionary<State, int> dict )
	{
		if( s.count == 0 )
			return s;

		//if it's not the first move, and the resulting state is the same as the previous one, kill the move
		if( s.previous != null && s.current != null && s.current.Equals(s.previous.current) )
		{
			return null;
		}
		// Only the first four steps are memoized. A state already reached at the same or a
		// shallower step is pruned; otherwise its step is recorded.
		if( step < 4 ){
			try
			{
				int d = dict[s];
				if( d <= step ){
					return null;
				}
			}catch(KeyNotFoundException){}
			dict[s] = step;
		}
		if( step >= max )
			return null;

		State shortest = null;

		// The scan covers a 7 by 7 grid. Once any branch returns a goal state, the shortest ==
		// null guards skip every remaining move, so the first solution in scan order is returned.
		for( int i=0;i<7;++i )
		for( int j=0;j<7;++j ){
			if( s.current[i,j] == null )
				continue;
			//Up
			if( shortest == null && i > 0 )
				shortest = ShortestWay( shortest, solveStateDFS(
					new State( s, new Move( 
						new Cell.Coord(i, j), new Cell.Coord(i-1, j) )), step+1, max, dict ) );
			//Down
			if( shortest == null && i < 7 )
				shortest = ShortestWay( shortest, solveStateDFS(
					new State( s, new Move( 
						new Cell.Coord(i, j), new Cell.Coord(i+1, j) )), step+1, max, dict ) );
			//Left
			if( shortest == null && j > 0 )
				shortest = ShortestWay( shortest, solveStateDFS(
					new State( s, new Move( 
						new Cell.Coord(i, j), new Cell.Coord(i, j-1) )), step+1, max, dict ) );
			//Right
			if( shortest == null && j < 7 )
				shortest = ShortestWay( shortest, solveStateDFS(
					new State( s, new Move( 
						new Cell.Coord(i, j), new Cell.Coord(i, j+1) )), step+1, max, dict ) );
		}
		return shortest;
	}

	State ShortestWay( State s1, State s2 )
	{
		if( s1 == null )
			return s2;
		if( s2 == null )
			return s1;

		return s1.Length < s2.Length ? s1 : s2;
	}

	class State
	{
		public State( State p, Move m  )
		{
			_previous = p;
			_move = m;
			_current = new Level(p.current);
			if( _previous != null )
				LevelManager.StaticMove( _current, _move );
		}

		public State( Level l )
		{
			_previous = null;
			_current = new Level(l);
		}

		private Level _current;

		public Level current
		{
			get{ return _current; }
		}

		public Move move
		{
			get{ return _move; }
		}

		private Move _move;

		public State previous
		{
			get{ return _previous; }
		}

		public int count
		{
			get{ return _current.ToGenerate.Count; }
		}

		private State _previous;

		public override string ToString()
		{
			// The first state has no move; its text is asked for when a dictionary lookup misses.
			return move == null ? string.Empty : move.ToString();
		}

		public int Length
		{
			get{
				// Counts states including the root, so a path of two moves has Length 3.
				if( _previous == null )
					return 1;
				return 1 + previous.Length;
			}
		}

		/// <summary>
		/// Two states are equal when their levels are equal, which lets the dictionary spot the
		/// same position reached by different paths.
		/// </summary>
		public override bool Equals (object obj)
		{
			if (obj is State) {
				return current.Equals (((State)obj).current);
			} else {
				return false;
			}
		}

		public override int GetHashCode ()
		{
			return _current.GetHashCode ();
		}
		
		
	}
}
