/*
 * Holds fixed-size sets of edges as consecutive named fields, so each struct keeps its lines
 * inline: twelve for a box and three for a triangle.
 */
namespace Quantum.Physics3D {
  using System.Diagnostics.CodeAnalysis;
  using Photon.Deterministic;
  using static Photon.Deterministic.Native;

  internal unsafe struct CustomEdgesBox {
    public CustomLine e_00;
    public CustomLine e_01;
    public CustomLine e_02;
    public CustomLine e_03;
    public CustomLine e_04;
    public CustomLine e_05;
    public CustomLine e_06;
    public CustomLine e_07;
    public CustomLine e_08;
    public CustomLine e_09;
    public CustomLine e_10;
    public CustomLine e_11;
  }

  internal unsafe struct CustomEdgesTriangle {
    public CustomLine e_0;
    public CustomLine e_1;
    public CustomLine e_2;
  }
}
