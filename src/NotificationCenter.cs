/*
 * Runs an in-process publish/subscribe bus: callers register Observer callbacks under an event
 * name, and Post synchronously calls each callback registered for that name, passing the name and
 * a data object. All subscribers share one dictionary reached through the lazily created Instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Assertions;
using UnityEngine;
public class NotificationCenter
{
    private static NotificationCenter instance;
    public delegate void Observer(string eventName , System.Object data);
    /// <summary>
    /// Maps each event name to its callbacks in registration order; a list is created on the first
    /// AddObserver for a name and is kept even after it becomes empty.
    /// </summary>
    private Dictionary<string, List<Observer> > observersByName = new Dictionary<string, List<Observer> >();

    public NotificationCenter()
    {

    }
    public static NotificationCenter Instance
    {
        get
        {
            if(instance == null)
            {
                instance = new NotificationCenter();
            }
            return instance;
        }
    }

    /// <summary>
    /// 添加观察(订阅)
    /// </summary>
    /// <param name="name">事件名称</param>
    /// <param name="observer">处理回调</param>
    public Observer AddObserver(string name , Observer observer)
    {
        List<Observer> list = null;
        if (observersByName.ContainsKey(name))
        {
            list = observersByName[name];
        }
        if (list == null)
        {
            list = new List<Observer>();
            observersByName[name] = list;
        }
        // A delegate equal to one already listed, with the same method and target, is not added
        // again, so it runs once per Post.
        if(!list.Contains(observer))
        {
            list.Add(observer);
        }
        return observer;
    }

    /// <summary>
    /// 移除观察(取消订阅)
    /// </summary>
    public Observer RemoveObserver(Observer observer)
    {
        foreach(String eventName in observersByName.Keys)
        {
            List<Observer> list = observersByName[eventName];
            if(list.Contains(observer))
            {
                list.Remove(observer);
            }
        }
        return observer;
    }

    public void RemoveObserver(String eventName)
    {
        observersByName.Remove(eventName);
    }

    /// <summary>
    /// 发布事件
    /// </summary>
    /// <param name="name">事件名称</param>
    /// <param name="data">数据</param>
    public void Post(String name , System.Object data = null)
    {
        if (observersByName.ContainsKey(name))
        {
            List<Observer> list = observersByName[name];
            if(list != null)
            {
                // Callbacks run in registration order; one that adds or removes observers for this
                // same event while running makes the List enumeration throw.
                foreach(Observer observer in list)
                {
                    observer(name , data);
                }
            }
        }
    }
}
