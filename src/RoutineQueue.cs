/*
 * Runs a queue of scripted steps in order, advancing only the head step on each Update call by a
 * fixed-point time step. Delay steps accumulate time, and Delay1Update uses up exactly one call.
 * Function steps run once. Loop steps repeat until their callback returns false.
 */
using System;
using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;

public class RoutineQueue {
    public struct Routine {
        public RoutineType type;
        public Action function;
        public Fix Delay;
        public Func<Fix, bool> loop;
    }

    public enum RoutineType {
        Delay,
        Delay1Update,
        Function,
        Loop
    }

    private Queue<Routine> queue = new Queue<Routine>();

    private Fix TimeDelayed;

    public void Delay(Fix delay) {
        queue.Enqueue(new Routine {type = RoutineType.Delay, Delay = delay});
    }

    public void Function(Action function) {
        queue.Enqueue(new Routine {type = RoutineType.Function, function = function});
    }

    public void Delay1Update() {
        queue.Enqueue(new Routine {type = RoutineType.Delay1Update});
    }

    public void WhileLoop(Func<Fix, bool> func) {
        queue.Enqueue(new Routine {type = RoutineType.Loop, loop = func});
    }

    public void Clear() {
        queue.Clear();
    }



    public void Update(Fix deltaTime) {
        if (queue.Count == 0) return;

        // At most one step finishes per Update, so the step after a completed delay only runs on
        // the next call.
        var r = queue.Peek();
        switch (r.type) {
            case RoutineType.Delay:
                TimeDelayed += deltaTime;

                // The comparison is strictly greater, and the timer resets to zero, discarding any
                // overshoot. A delay of 1 with steps of 0.4 therefore ends on the third call, at
                // 1.2.
                if (TimeDelayed > r.Delay) {
                    TimeDelayed = Fix.Zero;
                    queue.Dequeue();
                } else
                    return;

                break;
            case RoutineType.Delay1Update:
                queue.Dequeue();
                return;

            case RoutineType.Function:
                // The step is removed before its action runs, so an action that enqueues or clears
                // only affects the steps after it.
                queue.Dequeue().function();

                return;
            case RoutineType.Loop:
                if (!r.loop(deltaTime))
                    queue.Dequeue();
                return; 
        }
    }
}
